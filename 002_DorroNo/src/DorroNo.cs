/*
 * Bridges COM connection-point events from a voice, speak, listen and fax component into .NET
 * delegates. Each event interface has a sink helper class and a provider class. When a handler is
 * added, the provider finds the component's connection point on first use, creates a new sink
 * holding just that delegate and advises it. When a handler is removed, the provider finds the
 * first sink whose delegate equals it, unadvises it by its cookie, and releases the connection
 * point if that sink was the only one. Adds and removes on one provider are serialized by locking
 * the provider instance.
 */
namespace DorroNo
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM-visible sink for the voice event interface; with ClassInterfaceType.None, COM sees only
    /// the implemented event interface and no generated class interface. The provider creates one
    /// instance per added handler and sets exactly one of the delegate fields, so each incoming
    /// call fires at most one handler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IKDVoiceEvents_SinkHelper : IKDVoiceEvents
    {
        
        /// <summary>
        /// Public so the provider can assign it after Advise; stays null unless this sink was
        /// created by add_OnControlEvents, in which case the other delegate fields stay null.
        /// </summary>
        public IKDVoiceEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
        
        public IKDVoiceEvents_OnVUMeterEventHandler m_OnVUMeterDelegate;
        
        public IKDVoiceEvents_OnSilenceDetectedEventHandler m_OnSilenceDetectedDelegate;
        
        public IKDVoiceEvents_OnTimerRecEventHandler m_OnTimerRecDelegate;
        
        public IKDVoiceEvents_OnTimerPlayEventHandler m_OnTimerPlayDelegate;
        
        public IKDVoiceEvents_OnSoundStateEventHandler m_OnSoundStateDelegate;
        
        /// <summary>
        /// Connection cookie returned by Advise; the provider passes it back to Unadvise to
        /// disconnect this specific sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Called by the COM source through the connection point; forwards the four integers
        /// unchanged to the stored delegate, or does nothing when this sink was advised for another
        /// event.
        /// </summary>
        public void OnControlEvents(int a, int b, int c, int d)
        {
            // Copying the field into a local before the null test means a concurrent reset of the
            // field to null cannot turn the check-then-call into a null invocation.
            IKDVoiceEvents_OnControlEventsEventHandler handler = m_OnControlEventsDelegate;
            if (handler != null)
            {
                handler(a, b, c, d);
            }
        }

        /// <summary>
        /// Forwards the meter value unchanged; a no-op on sinks created for other events.
        /// </summary>
        public void OnVUMeter(int a)
        {
            IKDVoiceEvents_OnVUMeterEventHandler handler = m_OnVUMeterDelegate;
            if (handler != null)
            {
                handler(a);
            }
        }

        /// <summary>
        /// Parameterless notification; fires only on sinks created by add_OnSilenceDetected.
        /// </summary>
        public void OnSilenceDetected()
        {
            IKDVoiceEvents_OnSilenceDetectedEventHandler handler = m_OnSilenceDetectedDelegate;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Forwards the recording timer value as received, with no conversion.
        /// </summary>
        public void OnTimerRec(int a)
        {
            IKDVoiceEvents_OnTimerRecEventHandler handler = m_OnTimerRecDelegate;
            if (handler != null)
            {
                handler(a);
            }
        }

        /// <summary>
        /// Forwards the playback timer value as received, with no conversion.
        /// </summary>
        public void OnTimerPlay(int a)
        {
            IKDVoiceEvents_OnTimerPlayEventHandler handler = m_OnTimerPlayDelegate;
            if (handler != null)
            {
                handler(a);
            }
        }

        /// <summary>
        /// Passes the state enum value and two integers straight through to the handler.
        /// </summary>
        public void OnSoundState(TxSoundState a, int b, int c)
        {
            IKDVoiceEvents_OnSoundStateEventHandler handler = m_OnSoundStateDelegate;
            if (handler != null)
            {
                handler(a, b, c);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly, such as the provider, creates sinks; every
        /// delegate starts null and the cookie starts at zero until Advise returns the real one.
        /// </summary>
        internal IKDVoiceEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnControlEventsDelegate = null;
            m_OnVUMeterDelegate = null;
            m_OnSilenceDetectedDelegate = null;
            m_OnTimerRecDelegate = null;
            m_OnTimerPlayDelegate = null;
            m_OnSoundStateDelegate = null;
        }
    }

    internal sealed partial class IKDVoiceEvents_EventProvider : IKDVoiceEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Set once by the constructor and never cleared, so Init can query it again after a full
        /// teardown.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink per added handler, in add order; null both before the first add and after the
        /// last sink is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null means not connected: each add method calls Init when it sees null, and remove
        /// resets it to null when the last sink is removed.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the voice event interface by its GUID and starts an
        /// empty sink list; it always runs inside the caller's lock, so two adds cannot both
        /// initialize.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint pCP = null;
            System.Guid iid = typeof(IKDVoiceEvents).GUID;
            // The GUID comes from the managed interface type, so its Guid attribute must match the
            // IID the component exposes, or the lookup fails and no events arrive.
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Subscribes one handler by advising a brand-new sink; adding the same delegate twice
        /// creates two sinks and two connections, so it fires twice per event.
        /// </summary>
        public void add_OnControlEvents(IKDVoiceEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                // Lazy setup: the first add, or the first add after everything was removed,
                // performs the connection-point lookup.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the sink is stored, so if it throws, nothing is added to the
                // list and the handler stays unsubscribed.
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnControlEventsDelegate = handler;
                // Keeping the sink in the list is what lets remove find its cookie later.
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes the first sink whose control-events delegate equals the handler; a handler
        /// that was never added, or a call made before any add, changes nothing.
        /// </summary>
        public void remove_OnControlEvents(IKDVoiceEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                // When the list is null (never initialized or fully torn down), len is 0 and the
                // loop does not run.
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    // Delegate equality compares target and method, so a new delegate built from
                    // the same instance method matches the one that was added.
                    if (helper.m_OnControlEventsDelegate != null && helper.m_OnControlEventsDelegate.Equals(handler))
                    {
                        // The sink leaves the list before Unadvise is called; if Unadvise throws,
                        // the list no longer tracks the sink.
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        // len is the count before removal, so this is true only when the removed
                        // sink was the last one: with two sinks the first removal sees len 2 and
                        // keeps the connection, the second sees len 1 and releases it.
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        // Stops after the first match, so a handler added twice needs two removes;
                        // this also keeps the loop from indexing the shrunken list.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same subscribe path as add_OnControlEvents, but the new sink carries only the meter
        /// delegate.
        /// </summary>
        public void add_OnVUMeter(IKDVoiceEvents_OnVUMeterEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnVUMeterDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Matches only sinks whose meter delegate is set; sinks for other events are skipped even
        /// if they hold an equal delegate.
        /// </summary>
        public void remove_OnVUMeter(IKDVoiceEvents_OnVUMeterEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnVUMeterDelegate != null && helper.m_OnVUMeterDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink that reacts only to silence notifications.
        /// </summary>
        public void add_OnSilenceDetected(IKDVoiceEvents_OnSilenceDetectedEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSilenceDetectedDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Removes the first silence sink equal to the handler and tears down the connection if it
        /// was the only sink of any kind.
        /// </summary>
        public void remove_OnSilenceDetected(IKDVoiceEvents_OnSilenceDetectedEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnSilenceDetectedDelegate != null && helper.m_OnSilenceDetectedDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for the recording timer event.
        /// </summary>
        public void add_OnTimerRec(IKDVoiceEvents_OnTimerRecEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnTimerRecDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// The teardown condition counts all sinks in the shared list, not just timer ones, so the
        /// connection stays open while any other handler is still subscribed.
        /// </summary>
        public void remove_OnTimerRec(IKDVoiceEvents_OnTimerRecEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnTimerRecDelegate != null && helper.m_OnTimerRecDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for the playback timer event.
        /// </summary>
        public void add_OnTimerPlay(IKDVoiceEvents_OnTimerPlayEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnTimerPlayDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes one playback timer handler, following the same search, unadvise and release
        /// sequence as the other remove methods.
        /// </summary>
        public void remove_OnTimerPlay(IKDVoiceEvents_OnTimerPlayEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnTimerPlayDelegate != null && helper.m_OnTimerPlayDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for sound state changes.
        /// </summary>
        public void add_OnSoundState(IKDVoiceEvents_OnSoundStateEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDVoiceEvents_SinkHelper helper = new IKDVoiceEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSoundStateDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes one sound state handler; the last removal overall releases the connection
        /// point and clears the list.
        /// </summary>
        public void remove_OnSoundState(IKDVoiceEvents_OnSoundStateEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDVoiceEvents_SinkHelper helper = (IKDVoiceEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnSoundStateDelegate != null && helper.m_OnSoundStateDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the container cast to the connection-point container interface; a container
        /// that does not implement it throws InvalidCastException here, while the connection-point
        /// lookup is left to the first add.
        /// </summary>
        public IKDVoiceEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// Invokes, through reflection, whatever instance Finalize method is found on the runtime
        /// type, then suppresses finalization so the garbage collector does not run it a second
        /// time.
        /// </summary>
        public void Dispose()
        {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// COM-visible sink for the speak event interface; it has a single event, so each instance
    /// carries one delegate.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IKDSpeakEvents_SinkHelper : IKDSpeakEvents
    {
        
        /// <summary>
        /// Assigned by add_OnSpeakState after Advise succeeds; null until then.
        /// </summary>
        public IKDSpeakEvents_OnSpeakStateEventHandler m_OnSpeakStateDelegate;
        
        public int m_dwCookie;

        /// <summary>
        /// Passes the speak state and the accompanying string to the handler unchanged; a null
        /// string from COM arrives as null.
        /// </summary>
        public void OnSpeakState(TxSpeakState a, string b)
        {
            IKDSpeakEvents_OnSpeakStateEventHandler handler = m_OnSpeakStateDelegate;
            if (handler != null)
            {
                handler(a, b);
            }
        }

        /// <summary>
        /// Starts disconnected: no delegate and a zero cookie until the provider advises it.
        /// </summary>
        internal IKDSpeakEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnSpeakStateDelegate = null;
        }
    }

    internal sealed partial class IKDSpeakEvents_EventProvider : IKDSpeakEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Kept for the provider's lifetime so Init can run again after teardown.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Holds each advised speak sink; it is recreated by Init and set to null when the last
        /// sink is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null between teardowns; its null state is the signal for the add method to reconnect.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Finds the speak event connection point using the interface's GUID and resets the sink
        /// list to empty.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint pCP = null;
            System.Guid iid = typeof(IKDSpeakEvents).GUID;
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call advises a separate sink, so N adds of the same delegate produce N deliveries
        /// per event.
        /// </summary>
        public void add_OnSpeakState(IKDSpeakEvents_OnSpeakStateEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDSpeakEvents_SinkHelper helper = new IKDSpeakEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnSpeakStateDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Removes the first matching sink, unadvises its cookie, and releases the connection point
        /// when that sink was the only one.
        /// </summary>
        public void remove_OnSpeakState(IKDSpeakEvents_OnSpeakStateEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDSpeakEvents_SinkHelper helper = (IKDSpeakEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnSpeakStateDelegate != null && helper.m_OnSpeakStateDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Defers all COM work until the first handler is added; the cast here fails fast for an
        /// object that is not a connection-point container.
        /// </summary>
        public IKDSpeakEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// Same reflective Finalize call followed by SuppressFinalize as in the voice provider.
        /// </summary>
        public void Dispose()
        {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// COM-visible sink for the listen event interface; the provider sets one of its four delegates
    /// per instance.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IKDListenEvents_SinkHelper : IKDListenEvents
    {
        
        /// <summary>
        /// Set only on sinks created by add_OnControlEvents of the listen provider.
        /// </summary>
        public IKDListenEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
        
        public IKDListenEvents_OnVUMeterEventHandler m_OnVUMeterDelegate;
        
        public IKDListenEvents_OnListenStateEventHandler m_OnListenStateDelegate;
        
        public IKDListenEvents_OnRecognitionEventHandler m_OnRecognitionDelegate;
        
        /// <summary>
        /// Cookie from Advise, used by remove to disconnect exactly this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Forwards three integers and a string as received.
        /// </summary>
        public void OnControlEvents(int a, int b, int c, string d)
        {
            IKDListenEvents_OnControlEventsEventHandler handler = m_OnControlEventsDelegate;
            if (handler != null)
            {
                handler(a, b, c, d);
            }
        }

        public void OnVUMeter(int a)
        {
            IKDListenEvents_OnVUMeterEventHandler handler = m_OnVUMeterDelegate;
            if (handler != null)
            {
                handler(a);
            }
        }

        /// <summary>
        /// Passes the listen state enum value and its integer argument through unchanged.
        /// </summary>
        public void OnListenState(TxListenState a, int b)
        {
            IKDListenEvents_OnListenStateEventHandler handler = m_OnListenStateDelegate;
            if (handler != null)
            {
                handler(a, b);
            }
        }

        /// <summary>
        /// Forwards the recognized text as received, with no filtering.
        /// </summary>
        public void OnRecognition(string a)
        {
            IKDListenEvents_OnRecognitionEventHandler handler = m_OnRecognitionDelegate;
            if (handler != null)
            {
                handler(a);
            }
        }

        /// <summary>
        /// All four delegates start null, so until the provider sets one, every callback on this
        /// sink is a no-op.
        /// </summary>
        internal IKDListenEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnControlEventsDelegate = null;
            m_OnVUMeterDelegate = null;
            m_OnListenStateDelegate = null;
            m_OnRecognitionDelegate = null;
        }
    }

    internal sealed partial class IKDListenEvents_EventProvider : IKDListenEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Set by the constructor and reused by every reconnection.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Shared by all four listen events, so teardown happens only once no sink of any kind
        /// remains.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Lazily obtained by Init and released when the last sink is removed.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the listen event connection point and resets the sink list to empty.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint pCP = null;
            System.Guid iid = typeof(IKDListenEvents).GUID;
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Creates, advises and records a sink that forwards only listen control events.
        /// </summary>
        public void add_OnControlEvents(IKDListenEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDListenEvents_SinkHelper helper = new IKDListenEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnControlEventsDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Scans in add order and removes only the first sink whose control-events delegate equals
        /// the handler.
        /// </summary>
        public void remove_OnControlEvents(IKDListenEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDListenEvents_SinkHelper helper = (IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnControlEventsDelegate != null && helper.m_OnControlEventsDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink that forwards only listen meter values.
        /// </summary>
        public void add_OnVUMeter(IKDListenEvents_OnVUMeterEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDListenEvents_SinkHelper helper = new IKDListenEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnVUMeterDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes one listen meter handler; when len was 1, it releases the connection point
        /// and clears the list.
        /// </summary>
        public void remove_OnVUMeter(IKDListenEvents_OnVUMeterEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDListenEvents_SinkHelper helper = (IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnVUMeterDelegate != null && helper.m_OnVUMeterDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for listen state changes.
        /// </summary>
        public void add_OnListenState(IKDListenEvents_OnListenStateEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDListenEvents_SinkHelper helper = new IKDListenEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnListenStateDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Removes the first matching listen state sink; other sinks and their connections are
        /// untouched.
        /// </summary>
        public void remove_OnListenState(IKDListenEvents_OnListenStateEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDListenEvents_SinkHelper helper = (IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnListenStateDelegate != null && helper.m_OnListenStateDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink that forwards recognition results.
        /// </summary>
        public void add_OnRecognition(IKDListenEvents_OnRecognitionEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDListenEvents_SinkHelper helper = new IKDListenEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnRecognitionDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes a recognition handler, releasing the connection point if this was the only
        /// remaining sink.
        /// </summary>
        public void remove_OnRecognition(IKDListenEvents_OnRecognitionEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDListenEvents_SinkHelper helper = (IKDListenEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnRecognitionDelegate != null && helper.m_OnRecognitionDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the container for later lookups; no connection point is requested until a handler
        /// is added.
        /// </summary>
        public IKDListenEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// Runs the Finalize method found by reflection, then suppresses finalization of this
        /// object.
        /// </summary>
        public void Dispose()
        {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// COM-visible sink for the fax event interface; each instance forwards one of three events,
    /// chosen by which delegate the provider sets.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IKDFaxEvents_SinkHelper : IKDFaxEvents
    {
        
        /// <summary>
        /// Non-null only on sinks created by the fax provider's add_OnControlEvents.
        /// </summary>
        public IKDFaxEvents_OnControlEventsEventHandler m_OnControlEventsDelegate;
        
        public IKDFaxEvents_OnPageProgressEventHandler m_OnPageProgressDelegate;
        
        public IKDFaxEvents_OnFaxStateEventHandler m_OnFaxStateDelegate;
        
        /// <summary>
        /// Cookie assigned after Advise; remove passes it to Unadvise.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Forwards five integers and a string unchanged to the handler.
        /// </summary>
        public void OnControlEvents(int a, int b, int c, int d, int e, string f)
        {
            IKDFaxEvents_OnControlEventsEventHandler handler = m_OnControlEventsDelegate;
            if (handler != null)
            {
                handler(a, b, c, d, e, f);
            }
        }

        /// <summary>
        /// Passes the operation enum value and three integers through as received.
        /// </summary>
        public void OnPageProgress(TxFaxOperation a, int b, int c, int d)
        {
            IKDFaxEvents_OnPageProgressEventHandler handler = m_OnPageProgressDelegate;
            if (handler != null)
            {
                handler(a, b, c, d);
            }
        }

        /// <summary>
        /// Forwards the fax state, an integer and a string without conversion.
        /// </summary>
        public void OnFaxState(TxFaxState a, int b, string c)
        {
            IKDFaxEvents_OnFaxStateEventHandler handler = m_OnFaxStateDelegate;
            if (handler != null)
            {
                handler(a, b, c);
            }
        }

        /// <summary>
        /// Starts with no delegates and a zero cookie; the provider fills in one delegate and the
        /// real cookie.
        /// </summary>
        internal IKDFaxEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnControlEventsDelegate = null;
            m_OnPageProgressDelegate = null;
            m_OnFaxStateDelegate = null;
        }
    }
    /// <summary>
    /// Advises one IKDFaxEvents sink per added handler, as the voice provider does.
    /// </summary>
    internal sealed partial class IKDFaxEvents_EventProvider : IKDFaxEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Never reset, so the fax connection point can be looked up again after a full teardown.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One entry per advised fax sink; null outside an active connection.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null until the first add and again after the last remove.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called under the add method's lock whenever there is no connection point.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint pCP = null;
            // IID of the fax event interface. It must match the interface
            // IKDFaxEvents_SinkHelper implements.
            System.Guid iid = typeof(IKDFaxEvents).GUID;
            // If the component has no connection point for this IID, the lookup fails and the add
            // that triggered it does not subscribe its handler.
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Creates and advises a sink that forwards only fax control events, then records it for
        /// removal.
        /// </summary>
        public void add_OnControlEvents(IKDFaxEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDFaxEvents_SinkHelper helper = new IKDFaxEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnControlEventsDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unadvises the first sink whose control-events delegate equals the handler; the
        /// connection point is released only when that sink was the sole entry.
        /// </summary>
        public void remove_OnControlEvents(IKDFaxEvents_OnControlEventsEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDFaxEvents_SinkHelper helper = (IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnControlEventsDelegate != null && helper.m_OnControlEventsDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for page progress reports.
        /// </summary>
        public void add_OnPageProgress(IKDFaxEvents_OnPageProgressEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDFaxEvents_SinkHelper helper = new IKDFaxEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnPageProgressDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Removes the first matching page progress sink; with other sinks still listed, the
        /// connection stays open.
        /// </summary>
        public void remove_OnPageProgress(IKDFaxEvents_OnPageProgressEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDFaxEvents_SinkHelper helper = (IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnPageProgressDelegate != null && helper.m_OnPageProgressDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink for fax state changes.
        /// </summary>
        public void add_OnFaxState(IKDFaxEvents_OnFaxStateEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                IKDFaxEvents_SinkHelper helper = new IKDFaxEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnFaxStateDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes one fax state handler and performs full teardown when it was the last sink.
        /// </summary>
        public void remove_OnFaxState(IKDFaxEvents_OnFaxStateEventHandler handler)
        {
            lock (this)
            {
                int len = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                for (int i = 0; i < len; i++)
                {
                    IKDFaxEvents_SinkHelper helper = (IKDFaxEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if (helper.m_OnFaxStateDelegate != null && helper.m_OnFaxStateDelegate.Equals(handler))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        if (len == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Casts and stores the container; all connection work waits for the first add.
        /// </summary>
        public IKDFaxEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// Invokes the Finalize method found by reflection, then calls SuppressFinalize so it does
        /// not run again during garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
