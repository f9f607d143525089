/*
 * Declares the managed view of the telephony components' COM surface: enumerations, the IKDPhone
 * dispatch interface, and dispatch source interfaces for the phone, voice, speak, listen, fax and
 * wave-editor events. It also declares one delegate per source method and _Event interfaces that
 * present those methods as .NET events. The voice, speak, listen and fax providers implement their
 * _Event interface explicitly, forwarding each delegate to an add_ or remove_ method named after
 * the event. Every provider finalizer here locks its instance and hands its connection point, its
 * sink-helper list and a cookie reader to EventProviderRelease, which unadvises each sink and then
 * releases the connection point.
 */
namespace DorroNo
{
    using System;
    using System.Runtime.InteropServices;
    // The enums that the sinks pass on, with members only where some code names them.
    public enum TxSoundState { }
    /// <summary>
    /// An enumeration without members still carries any integer the component sends, because a C#
    /// enum holds every value of its underlying int type.
    /// </summary>
    public enum TxSpeakState { }
    public enum TxListenState { }
    public enum TxFaxOperation { }
    public enum TxFaxState { }
    public enum TxExtPhoneState { }
    public enum TxTypeOfInfo { }
    public enum TxConsultCallState { }
    public enum TxLineState { }
    /// <summary>
    /// The members take the values 0 to 7 in this order, and DorroNoCtrl.Map matches them by name,
    /// so reordering them changes which raw value from the component becomes which TAPI2 state.
    /// </summary>
    public enum TxCallState { Idle, Offering, Dialing, Proceeding, Ringback, Busy, Connected, Disconnected }

    /// <summary>
    /// The phone component's own interface, with the members that DorroNoCtrl calls: its lines by
    /// index, the active line, and MakeCall, which reports false when the component fails to dial.
    /// </summary>
    [Guid("6A0C3E52-8F3B-4C71-9B1E-2D4F5A6B7C81")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDPhone
    {
        /// <summary>
        /// DorroNoCtrl sizes its line list from NumLines and calls GetLineName for every index from
        /// 0 to NumLines - 1.
        /// </summary>
        int NumLines { get; }
        string GetLineName(int index);
        /// <summary>
        /// The index set here is the position of a name in that list.
        /// </summary>
        int ActiveLine { get; set; }
        /// <summary>
        /// DorroNoCtrl turns false into an OnError event rather than an exception.
        /// </summary>
        bool MakeCall(string number);
    }

    // The components' sink interfaces: each [Guid] is the IID that its provider asks the container for.
    [Guid("41D2AD3D-B777-446C-9826-7FF7F35E74C7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDPhoneEvents
    {
        /// <summary>
        /// The nineteen methods here match the nineteen events of IKDPhoneEvents_Event and the
        /// nineteen IKDPhoneEvents_ delegates one for one, in name and parameters, so changing one
        /// means changing the other two.
        /// </summary>
        void OnControlEvents(int Event, int Param1, int Param2, int Param3, int Param4, string bstrParam1, string bstrParam2, bool bParam3);
        void OnTAPIEvent(int dwDevice, int dwMsg, int dwCallbackInstance, int dwParam1, int dwParam2);
        void OnConnectedID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
        void OnRedirectingID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
        void OnRedirectionID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
        void OnExtPhoneChanged(TxExtPhoneState NewState);
        void OnToneDetected(int wParam, int lParam);
        void OnCallInfo(TxTypeOfInfo How, string Number, int dwParam1, int dwParam2);
        /// <summary>
        /// DorroNoCtrl uses only NewState; it does not read the three integers.
        /// </summary>
        void OnCallState(TxCallState NewState, int dwParam1, int dwParam2, int dwParam3);
        void OnCalledID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
        void OnConsultCallState(TxConsultCallState NewState, int dwParam1, int dwParam2, int dwParam3);
        void OnExtDevHandSetChanged();
        void OnExtDevAuxChanged();
        void OnHookState(bool State);
        /// <summary>
        /// The caller, called and connected ID methods share one parameter list. DorroNoCtrl reads
        /// the address from each of them and the name only from the caller and called IDs.
        /// </summary>
        void OnCallerID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
        void OnFaxToneDetected(int dwParam1);
        void OnDigitDetected(string bstrDigit, int dwParam1);
        void OnBeforeDisconnect(int dwParam);
        void OnLineState(TxLineState NewState, int dwParam);
    }

    [Guid("5E7E56E5-D818-4D90-8084-8A65E230877E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDVoiceEvents
    {
        /// <summary>
        /// OnControlEvents appears in five sink interfaces with different parameters, so the
        /// delegates below are told apart only by their interface-name prefix.
        /// </summary>
        void OnControlEvents(int a, int b, int c, int d);
        void OnVUMeter(int a);
        void OnSilenceDetected();
        void OnTimerRec(int a);
        void OnTimerPlay(int a);
        void OnSoundState(TxSoundState a, int b, int c);
    }

    [Guid("0267DCEB-14D3-4E63-AA68-41AF7CD5930A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDSpeakEvents
    {
        void OnSpeakState(TxSpeakState a, string b);
    }

    [Guid("F5C18E74-95EF-4328-BD50-B7779DC31A0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDListenEvents
    {
        void OnControlEvents(int a, int b, int c, string d);
        void OnVUMeter(int a);
        void OnListenState(TxListenState a, int b);
        void OnRecognition(string a);
    }

    [Guid("72CE7014-14A4-4C52-923D-CDCA70FEFF9D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDFaxEvents
    {
        void OnControlEvents(int a, int b, int c, int d, int e, string f);
        void OnPageProgress(TxFaxOperation a, int b, int c, int d);
        void OnFaxState(TxFaxState a, int b, string c);
    }

    [Guid("C185F278-F344-4E18-A72D-9282622CB126")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IKDWaveEditorEvents
    {
        void OnControlEvents(int Id);
        void OnEditChange();
        void OnSelectionChange();
        void OnPositionMaxChange();
        void OnPositionMinChange();
        void OnPositionChange();
    }

    // One delegate per event, with its sink method's parameters.
    public delegate void IKDPhoneEvents_OnControlEventsEventHandler(int Event, int Param1, int Param2, int Param3, int Param4, string bstrParam1, string bstrParam2, bool bParam3);
    public delegate void IKDPhoneEvents_OnTAPIEventEventHandler(int dwDevice, int dwMsg, int dwCallbackInstance, int dwParam1, int dwParam2);
    public delegate void IKDPhoneEvents_OnConnectedIDEventHandler(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
    public delegate void IKDPhoneEvents_OnRedirectingIDEventHandler(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
    public delegate void IKDPhoneEvents_OnRedirectionIDEventHandler(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
    public delegate void IKDPhoneEvents_OnExtPhoneChangedEventHandler(TxExtPhoneState NewState);
    public delegate void IKDPhoneEvents_OnToneDetectedEventHandler(int wParam, int lParam);
    public delegate void IKDPhoneEvents_OnCallInfoEventHandler(TxTypeOfInfo How, string Number, int dwParam1, int dwParam2);
    public delegate void IKDPhoneEvents_OnCallStateEventHandler(TxCallState NewState, int dwParam1, int dwParam2, int dwParam3);
    public delegate void IKDPhoneEvents_OnCalledIDEventHandler(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
    public delegate void IKDPhoneEvents_OnConsultCallStateEventHandler(TxConsultCallState NewState, int dwParam1, int dwParam2, int dwParam3);
    public delegate void IKDPhoneEvents_OnExtDevHandSetChangedEventHandler();
    public delegate void IKDPhoneEvents_OnExtDevAuxChangedEventHandler();
    public delegate void IKDPhoneEvents_OnHookStateEventHandler(bool State);
    public delegate void IKDPhoneEvents_OnCallerIDEventHandler(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason);
    public delegate void IKDPhoneEvents_OnFaxToneDetectedEventHandler(int dwParam1);
    public delegate void IKDPhoneEvents_OnDigitDetectedEventHandler(string bstrDigit, int dwParam1);
    public delegate void IKDPhoneEvents_OnBeforeDisconnectEventHandler(int dwParam);
    public delegate void IKDPhoneEvents_OnLineStateEventHandler(TxLineState NewState, int dwParam);
    public delegate void IKDVoiceEvents_OnControlEventsEventHandler(int a, int b, int c, int d);
    public delegate void IKDVoiceEvents_OnVUMeterEventHandler(int a);
    public delegate void IKDVoiceEvents_OnSilenceDetectedEventHandler();
    public delegate void IKDVoiceEvents_OnTimerRecEventHandler(int a);
    public delegate void IKDVoiceEvents_OnTimerPlayEventHandler(int a);
    public delegate void IKDVoiceEvents_OnSoundStateEventHandler(TxSoundState a, int b, int c);
    public delegate void IKDSpeakEvents_OnSpeakStateEventHandler(TxSpeakState a, string b);
    public delegate void IKDListenEvents_OnControlEventsEventHandler(int a, int b, int c, string d);
    public delegate void IKDListenEvents_OnVUMeterEventHandler(int a);
    public delegate void IKDListenEvents_OnListenStateEventHandler(TxListenState a, int b);
    public delegate void IKDListenEvents_OnRecognitionEventHandler(string a);
    public delegate void IKDFaxEvents_OnControlEventsEventHandler(int a, int b, int c, int d, int e, string f);
    public delegate void IKDFaxEvents_OnPageProgressEventHandler(TxFaxOperation a, int b, int c, int d);
    public delegate void IKDFaxEvents_OnFaxStateEventHandler(TxFaxState a, int b, string c);
    public delegate void IKDWaveEditorEvents_OnControlEventsEventHandler(int Id);
    public delegate void IKDWaveEditorEvents_OnEditChangeEventHandler();
    public delegate void IKDWaveEditorEvents_OnSelectionChangeEventHandler();
    public delegate void IKDWaveEditorEvents_OnPositionMaxChangeEventHandler();
    public delegate void IKDWaveEditorEvents_OnPositionMinChangeEventHandler();
    public delegate void IKDWaveEditorEvents_OnPositionChangeEventHandler();

    // The event interfaces through which the runtime finds each provider.
    [ComEventInterface(typeof(IKDPhoneEvents), typeof(IKDPhoneEvents_EventProvider))]
    public interface IKDPhoneEvents_Event
    {
        /// <summary>
        /// Each event is typed by its delegate and matches one public event of
        /// IKDPhoneEvents_EventProvider, which implements this interface.
        /// </summary>
        event IKDPhoneEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDPhoneEvents_OnTAPIEventEventHandler OnTAPIEvent;
        event IKDPhoneEvents_OnConnectedIDEventHandler OnConnectedID;
        event IKDPhoneEvents_OnRedirectingIDEventHandler OnRedirectingID;
        event IKDPhoneEvents_OnRedirectionIDEventHandler OnRedirectionID;
        event IKDPhoneEvents_OnExtPhoneChangedEventHandler OnExtPhoneChanged;
        event IKDPhoneEvents_OnToneDetectedEventHandler OnToneDetected;
        event IKDPhoneEvents_OnCallInfoEventHandler OnCallInfo;
        event IKDPhoneEvents_OnCallStateEventHandler OnCallState;
        event IKDPhoneEvents_OnCalledIDEventHandler OnCalledID;
        event IKDPhoneEvents_OnConsultCallStateEventHandler OnConsultCallState;
        event IKDPhoneEvents_OnExtDevHandSetChangedEventHandler OnExtDevHandSetChanged;
        event IKDPhoneEvents_OnExtDevAuxChangedEventHandler OnExtDevAuxChanged;
        event IKDPhoneEvents_OnHookStateEventHandler OnHookState;
        event IKDPhoneEvents_OnCallerIDEventHandler OnCallerID;
        event IKDPhoneEvents_OnFaxToneDetectedEventHandler OnFaxToneDetected;
        event IKDPhoneEvents_OnDigitDetectedEventHandler OnDigitDetected;
        event IKDPhoneEvents_OnBeforeDisconnectEventHandler OnBeforeDisconnect;
        event IKDPhoneEvents_OnLineStateEventHandler OnLineState;
    }

    /// <summary>
    /// Each attribute pairs a source interface with a provider class. The runtime creates that
    /// provider for a component when an event of this _Event interface is subscribed through the
    /// component's wrapper.
    /// </summary>
    [ComEventInterface(typeof(IKDVoiceEvents), typeof(IKDVoiceEvents_EventProvider))]
    public interface IKDVoiceEvents_Event
    {
        event IKDVoiceEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDVoiceEvents_OnVUMeterEventHandler OnVUMeter;
        event IKDVoiceEvents_OnSilenceDetectedEventHandler OnSilenceDetected;
        event IKDVoiceEvents_OnTimerRecEventHandler OnTimerRec;
        event IKDVoiceEvents_OnTimerPlayEventHandler OnTimerPlay;
        event IKDVoiceEvents_OnSoundStateEventHandler OnSoundState;
    }

    [ComEventInterface(typeof(IKDSpeakEvents), typeof(IKDSpeakEvents_EventProvider))]
    public interface IKDSpeakEvents_Event
    {
        event IKDSpeakEvents_OnSpeakStateEventHandler OnSpeakState;
    }

    [ComEventInterface(typeof(IKDListenEvents), typeof(IKDListenEvents_EventProvider))]
    public interface IKDListenEvents_Event
    {
        event IKDListenEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDListenEvents_OnVUMeterEventHandler OnVUMeter;
        event IKDListenEvents_OnListenStateEventHandler OnListenState;
        event IKDListenEvents_OnRecognitionEventHandler OnRecognition;
    }

    [ComEventInterface(typeof(IKDFaxEvents), typeof(IKDFaxEvents_EventProvider))]
    public interface IKDFaxEvents_Event
    {
        event IKDFaxEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDFaxEvents_OnPageProgressEventHandler OnPageProgress;
        event IKDFaxEvents_OnFaxStateEventHandler OnFaxState;
    }

    [ComEventInterface(typeof(IKDWaveEditorEvents), typeof(IKDWaveEditorEvents_EventProvider))]
    public interface IKDWaveEditorEvents_Event
    {
        event IKDWaveEditorEvents_OnControlEventsEventHandler OnControlEvents;
        event IKDWaveEditorEvents_OnEditChangeEventHandler OnEditChange;
        event IKDWaveEditorEvents_OnSelectionChangeEventHandler OnSelectionChange;
        event IKDWaveEditorEvents_OnPositionMaxChangeEventHandler OnPositionMaxChange;
        event IKDWaveEditorEvents_OnPositionMinChangeEventHandler OnPositionMinChange;
        event IKDWaveEditorEvents_OnPositionChangeEventHandler OnPositionChange;
    }

    internal sealed partial class IKDVoiceEvents_EventProvider
    {
        /// <summary>
        /// Because these events are implemented explicitly, they are reachable only through an
        /// IKDVoiceEvents_Event reference; each accessor passes its delegate on unchanged to the
        /// add_ or remove_ method of the same event name.
        /// </summary>
        event IKDVoiceEvents_OnControlEventsEventHandler IKDVoiceEvents_Event.OnControlEvents
        {
            add { add_OnControlEvents(value); }
            remove { remove_OnControlEvents(value); }
        }

        event IKDVoiceEvents_OnVUMeterEventHandler IKDVoiceEvents_Event.OnVUMeter
        {
            add { add_OnVUMeter(value); }
            remove { remove_OnVUMeter(value); }
        }

        /// <summary>
        /// Parameterless sink methods such as OnSilenceDetected use argument-free delegates,
        /// forwarded in the same way.
        /// </summary>
        event IKDVoiceEvents_OnSilenceDetectedEventHandler IKDVoiceEvents_Event.OnSilenceDetected
        {
            add { add_OnSilenceDetected(value); }
            remove { remove_OnSilenceDetected(value); }
        }

        event IKDVoiceEvents_OnTimerRecEventHandler IKDVoiceEvents_Event.OnTimerRec
        {
            add { add_OnTimerRec(value); }
            remove { remove_OnTimerRec(value); }
        }

        event IKDVoiceEvents_OnTimerPlayEventHandler IKDVoiceEvents_Event.OnTimerPlay
        {
            add { add_OnTimerPlay(value); }
            remove { remove_OnTimerPlay(value); }
        }

        /// <summary>
        /// OnSoundState carries TxSoundState, an enumeration without named members, so handlers get
        /// the raw value.
        /// </summary>
        event IKDVoiceEvents_OnSoundStateEventHandler IKDVoiceEvents_Event.OnSoundState
        {
            add { add_OnSoundState(value); }
            remove { remove_OnSoundState(value); }
        }

        /// <summary>
        /// Locking the instance keeps this release from interleaving with any other code that locks
        /// the same provider.
        /// </summary>
        ~IKDVoiceEvents_EventProvider()
        {
            lock (this)
            {
                // The cookie reader casts each list entry to IKDVoiceEvents_SinkHelper. An entry
                // of another type throws inside Release, where the exception is swallowed and the
                // remaining sinks stay advised.
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDVoiceEvents_SinkHelper)helper).m_dwCookie; });
            }
        }
    }

    internal sealed partial class IKDSpeakEvents_EventProvider
    {
        /// <summary>
        /// The speak provider has a single event, forwarded the same way.
        /// </summary>
        event IKDSpeakEvents_OnSpeakStateEventHandler IKDSpeakEvents_Event.OnSpeakState
        {
            add { add_OnSpeakState(value); }
            remove { remove_OnSpeakState(value); }
        }

        ~IKDSpeakEvents_EventProvider()
        {
            lock (this)
            {
                // Only the sink-helper type in the cookie reader differs from the voice provider's
                // finalizer.
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDSpeakEvents_SinkHelper)helper).m_dwCookie; });
            }
        }
    }

    internal sealed partial class IKDListenEvents_EventProvider
    {
        /// <summary>
        /// These accessors call methods with the same names as the voice provider's, but on this
        /// class and with the listen delegates.
        /// </summary>
        event IKDListenEvents_OnControlEventsEventHandler IKDListenEvents_Event.OnControlEvents
        {
            add { add_OnControlEvents(value); }
            remove { remove_OnControlEvents(value); }
        }

        event IKDListenEvents_OnVUMeterEventHandler IKDListenEvents_Event.OnVUMeter
        {
            add { add_OnVUMeter(value); }
            remove { remove_OnVUMeter(value); }
        }

        event IKDListenEvents_OnListenStateEventHandler IKDListenEvents_Event.OnListenState
        {
            add { add_OnListenState(value); }
            remove { remove_OnListenState(value); }
        }

        event IKDListenEvents_OnRecognitionEventHandler IKDListenEvents_Event.OnRecognition
        {
            add { add_OnRecognition(value); }
            remove { remove_OnRecognition(value); }
        }

        ~IKDListenEvents_EventProvider()
        {
            lock (this)
            {
                // The listen provider reads cookies from IKDListenEvents_SinkHelper entries; the
                // release itself is shared.
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDListenEvents_SinkHelper)helper).m_dwCookie; });
            }
        }
    }

    internal sealed partial class IKDFaxEvents_EventProvider
    {
        /// <summary>
        /// The fax provider's three events follow the same forwarding.
        /// </summary>
        event IKDFaxEvents_OnControlEventsEventHandler IKDFaxEvents_Event.OnControlEvents
        {
            add { add_OnControlEvents(value); }
            remove { remove_OnControlEvents(value); }
        }

        event IKDFaxEvents_OnPageProgressEventHandler IKDFaxEvents_Event.OnPageProgress
        {
            add { add_OnPageProgress(value); }
            remove { remove_OnPageProgress(value); }
        }

        event IKDFaxEvents_OnFaxStateEventHandler IKDFaxEvents_Event.OnFaxState
        {
            add { add_OnFaxState(value); }
            remove { remove_OnFaxState(value); }
        }

        ~IKDFaxEvents_EventProvider()
        {
            // The finalizer runs on the finalizer thread, so the lock makes it wait for any thread
            // still inside a locked block on this provider.
            lock (this)
            {
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDFaxEvents_SinkHelper)helper).m_dwCookie; });
            }
        }
    }

    internal sealed partial class IKDWaveEditorEvents_EventProvider
    {
        ~IKDWaveEditorEvents_EventProvider()
        {
            lock (this)
            {
                // The wave-editor finalizer releases in the same way, reading cookies from
                // IKDWaveEditorEvents_SinkHelper entries.
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDWaveEditorEvents_SinkHelper)helper).m_dwCookie; });
            }
        }
    }

    /// <summary>
    /// What every provider's finalizer does under its lock: unadvise each listed sink and release the
    /// connection point. A failure here is swallowed, as a finalizer must never throw.
    /// </summary>
    internal static class EventProviderRelease
    {
        /// <summary>
        /// cookieOf maps a list entry to the cookie that Advise returned for it, which Unadvise
        /// needs back. The caller supplies it because each provider keeps a different sink-helper
        /// type.
        /// </summary>
        internal static void Release(UCOMIConnectionPoint connectionPoint, System.Collections.ArrayList sinkHelpers, Converter<object, int> cookieOf)
        {
            try
            {
                // A null connection point means no sink is advised, so nothing is unadvised or
                // released. When it is set, the list must be non-null too, or the loop throws and
                // the catch ends the release.
                if (connectionPoint == null)
                    return;
                // Sinks are unadvised in list order, which is the order their handlers were added.
                // The first Unadvise or cookie read that throws ends the loop, skipping the later
                // sinks and ReleaseComObject.
                foreach (object helper in sinkHelpers)
                    connectionPoint.Unadvise(cookieOf(helper));
                // The connection point is released only after every Unadvise, since each Unadvise
                // still needs it.
                Marshal.ReleaseComObject(connectionPoint);
            }
            catch (Exception)
            {
            }
        }
    }
}
