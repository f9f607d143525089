/*
 * Checks IKDVoiceEvents_EventProvider and IKDWaveEditorEvents_EventProvider, which turn .NET
 * handler subscriptions into sinks advised on a ConnectionPointContainer. The container is built
 * with the interface GUIDs it offers connection points for. Raise invokes a sink method for an
 * interface, and AdvisedCount reports how many sinks are advised. The tests cover argument
 * passing, removing one handler among several, adding the same handler twice, removing before any
 * add, and Dispose.
 */
using System;
using System.Collections.Generic;
using DorroNo;
using DorroNoStandIn;
using Xunit;

/// <summary>
/// The two provider styles: the voice provider (add_/remove_ methods, reached through its
/// IKDVoiceEvents_Event interface) and the wave editor provider (events), on the stand-in.
/// </summary>
public class InteropTests
{
    [Fact]
    public void AddedHandlersReceiveEventsWithTheirArgumentsUnchanged()
    {
        ConnectionPointContainer voice = new ConnectionPointContainer(typeof(IKDVoiceEvents).GUID);
        // Used through IKDVoiceEvents_Event, where += and -= reach the provider's add_ and remove_
        // methods.
        IKDVoiceEvents_Event voiceEvents = new IKDVoiceEvents_EventProvider(voice);
        List<string> seen = new List<string>();
        // Joining 1, 2, 3 and 4 gives "control 1234", so both the values and their order are
        // checked.
        voiceEvents.OnControlEvents += delegate(int a, int b, int c, int d) { seen.Add("control " + a + b + c + d); };
        voiceEvents.OnVUMeter += delegate(int a) { seen.Add("vu " + a); };
        voice.Raise<IKDVoiceEvents>(delegate(IKDVoiceEvents sink) { sink.OnControlEvents(1, 2, 3, 4); });
        voice.Raise<IKDVoiceEvents>(delegate(IKDVoiceEvents sink) { sink.OnVUMeter(42); });
        Assert.Equal(new[] { "control 1234", "vu 42" }, seen);

        ConnectionPointContainer wave = new ConnectionPointContainer(typeof(IKDWaveEditorEvents).GUID);
        // The wave provider exposes events on the class itself, so no interface cast is needed.
        IKDWaveEditorEvents_EventProvider waveEvents = new IKDWaveEditorEvents_EventProvider(wave);
        int id = 0;
        waveEvents.OnControlEvents += delegate(int Id) { id = Id; };
        wave.Raise<IKDWaveEditorEvents>(delegate(IKDWaveEditorEvents sink) { sink.OnControlEvents(7); });
        Assert.Equal(7, id);
    }

    [Fact]
    public void RemovedHandlerGetsNoMoreEventsWhileAnotherStillDoes()
    {
        ConnectionPointContainer voice = new ConnectionPointContainer(typeof(IKDVoiceEvents).GUID);
        IKDVoiceEvents_Event voiceEvents = new IKDVoiceEvents_EventProvider(voice);
        int removed = 0, kept = 0;
        IKDVoiceEvents_OnTimerRecEventHandler gone = delegate(int a) { removed++; };
        voiceEvents.OnTimerRec += gone;
        voiceEvents.OnTimerRec += delegate(int a) { kept++; };
        // Removing gone must unadvise only its own sink. The kept handler still fires, and
        // AdvisedCount stays at 1.
        voiceEvents.OnTimerRec -= gone;
        voice.Raise<IKDVoiceEvents>(delegate(IKDVoiceEvents sink) { sink.OnTimerRec(1); });
        Assert.Equal(0, removed);
        Assert.Equal(1, kept);
        Assert.Equal(1, voice.AdvisedCount<IKDVoiceEvents>());

        ConnectionPointContainer wave = new ConnectionPointContainer(typeof(IKDWaveEditorEvents).GUID);
        IKDWaveEditorEvents_EventProvider waveEvents = new IKDWaveEditorEvents_EventProvider(wave);
        removed = kept = 0;
        IKDWaveEditorEvents_OnEditChangeEventHandler waveGone = delegate { removed++; };
        waveEvents.OnEditChange += waveGone;
        waveEvents.OnEditChange += delegate { kept++; };
        waveEvents.OnEditChange -= waveGone;
        wave.Raise<IKDWaveEditorEvents>(delegate(IKDWaveEditorEvents sink) { sink.OnEditChange(); });
        Assert.Equal(0, removed);
        Assert.Equal(1, kept);

        // A remove before any add finds no sink and changes nothing.
        ConnectionPointContainer fresh = new ConnectionPointContainer(typeof(IKDVoiceEvents).GUID, typeof(IKDWaveEditorEvents).GUID);
        ((IKDVoiceEvents_Event)new IKDVoiceEvents_EventProvider(fresh)).OnTimerRec -= gone;
        // Neither removal may throw, even though neither connection point has a sink.
        new IKDWaveEditorEvents_EventProvider(fresh).OnEditChange -= waveGone;
    }

    [Fact]
    public void SameHandlerAddedTwiceGetsEachEventTwice()
    {
        ConnectionPointContainer voice = new ConnectionPointContainer(typeof(IKDVoiceEvents).GUID);
        IKDVoiceEvents_Event voiceEvents = new IKDVoiceEvents_EventProvider(voice);
        int count = 0;
        IKDVoiceEvents_OnSilenceDetectedEventHandler handler = delegate { count++; };
        voiceEvents.OnSilenceDetected += handler;
        // Each add advises its own sink, so a single raise reaches the same delegate twice and
        // count ends at 2.
        voiceEvents.OnSilenceDetected += handler;
        voice.Raise<IKDVoiceEvents>(delegate(IKDVoiceEvents sink) { sink.OnSilenceDetected(); });
        Assert.Equal(2, count);

        ConnectionPointContainer wave = new ConnectionPointContainer(typeof(IKDWaveEditorEvents).GUID);
        IKDWaveEditorEvents_EventProvider waveEvents = new IKDWaveEditorEvents_EventProvider(wave);
        count = 0;
        IKDWaveEditorEvents_OnPositionChangeEventHandler waveHandler = delegate { count++; };
        waveEvents.OnPositionChange += waveHandler;
        waveEvents.OnPositionChange += waveHandler;
        wave.Raise<IKDWaveEditorEvents>(delegate(IKDWaveEditorEvents sink) { sink.OnPositionChange(); });
        Assert.Equal(2, count);
    }

    [Fact]
    public void DisposeUnadvisesEverySink()
    {
        ConnectionPointContainer voice = new ConnectionPointContainer(typeof(IKDVoiceEvents).GUID);
        IKDVoiceEvents_EventProvider voiceProvider = new IKDVoiceEvents_EventProvider(voice);
        voiceProvider.add_OnVUMeter(delegate(int a) { });
        voiceProvider.add_OnSoundState(delegate(TxSoundState a, int b, int c) { });
        // One sink per added handler: two handlers on different events give 2, and Dispose takes
        // the count to 0.
        Assert.Equal(2, voice.AdvisedCount<IKDVoiceEvents>());
        voiceProvider.Dispose();
        Assert.Equal(0, voice.AdvisedCount<IKDVoiceEvents>());

        ConnectionPointContainer wave = new ConnectionPointContainer(typeof(IKDWaveEditorEvents).GUID);
        IKDWaveEditorEvents_EventProvider waveProvider = new IKDWaveEditorEvents_EventProvider(wave);
        // Added through the class's events rather than add_ calls; Dispose must still unadvise
        // both.
        waveProvider.OnSelectionChange += delegate { };
        waveProvider.OnPositionMinChange += delegate { };
        waveProvider.Dispose();
        Assert.Equal(0, wave.AdvisedCount<IKDWaveEditorEvents>());
    }
}
