using Xunit;

