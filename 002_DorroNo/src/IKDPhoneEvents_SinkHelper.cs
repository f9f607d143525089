/*
 * Receives IKDPhoneEvents calls from a COM event source and hands each one to a matching delegate
 * field. The helper implements all nineteen event methods, and each method checks its own field
 * and either forwards every argument unchanged or returns without doing anything. Code that
 * connects the helper fills in whichever delegate fields it wants, plus m_dwCookie. Fields left
 * null make their events no-ops, so one helper can serve a single event or several.
 */
namespace DorroNo {
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated for COM, so the source reaches
    /// the helper only through IKDPhoneEvents.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class
              IKDPhoneEvents_SinkHelper : IKDPhoneEvents {
    
        /// <summary>
        /// Holds the number that identifies this helper's connection. It is 0 until the connecting
        /// code stores one, and nothing in this class reads it.
        /// </summary>
        public int m_dwCookie;
    
        /// <summary>
        /// Each delegate field is public so the connecting code can set it directly. A null field
        /// means that event is dropped.
        /// </summary>
        public IKDPhoneEvents_OnControlEventsEventHandler
              m_OnControlEventsDelegate;
        public void OnControlEvents(int Event, int Param1, int Param2, int Param3, int Param4, string bstrParam1, string bstrParam2, bool bParam3) {
            // The null check is the only guard. A call that arrives before a handler is set, or
            // after it is cleared, returns silently instead of throwing NullReferenceException.
            if (m_OnControlEventsDelegate != null)
                m_OnControlEventsDelegate(Event, Param1, Param2, Param3, Param4, bstrParam1, bstrParam2, bParam3);    
        }

    
        public IKDPhoneEvents_OnTAPIEventEventHandler
              m_OnTAPIEventDelegate;
        /// <summary>
        /// All five ints go straight to the handler; this class gives none of them a meaning.
        /// </summary>
        public void OnTAPIEvent(int dwDevice, int dwMsg, int dwCallbackInstance, int dwParam1, int dwParam2) {
            if (m_OnTAPIEventDelegate != null)
                m_OnTAPIEventDelegate(dwDevice, dwMsg, dwCallbackInstance, dwParam1, dwParam2);    
        }

    
        public IKDPhoneEvents_OnConnectedIDEventHandler
              m_OnConnectedIDDelegate;
        /// <summary>
        /// OnConnectedID, OnRedirectingID, OnRedirectionID, OnCalledID and OnCallerID share one
        /// parameter shape but have separate handler types and fields, so a handler for one does
        /// not receive the others.
        /// </summary>
        public void OnConnectedID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason) {
            if (m_OnConnectedIDDelegate != null)
                m_OnConnectedIDDelegate(dwParam1, bstrDisplayableAddress, bstrDisplayableName, dwReason);    
        }

    
        public IKDPhoneEvents_OnRedirectingIDEventHandler
              m_OnRedirectingIDDelegate;
        public void OnRedirectingID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason) {
            if (m_OnRedirectingIDDelegate != null)
                m_OnRedirectingIDDelegate(dwParam1, bstrDisplayableAddress, bstrDisplayableName, dwReason);    
        }

    
        public IKDPhoneEvents_OnRedirectionIDEventHandler
              m_OnRedirectionIDDelegate;
        public void OnRedirectionID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason) {
            if (m_OnRedirectionIDDelegate != null)
                m_OnRedirectionIDDelegate(dwParam1, bstrDisplayableAddress, bstrDisplayableName, dwReason);    
        }

    
        public IKDPhoneEvents_OnExtPhoneChangedEventHandler
              m_OnExtPhoneChangedDelegate;
        /// <summary>
        /// NewState arrives as a TxExtPhoneState value and is passed on without checking that it is
        /// a defined member of the enum.
        /// </summary>
        public void OnExtPhoneChanged(TxExtPhoneState NewState) {
            if (m_OnExtPhoneChangedDelegate != null)
                m_OnExtPhoneChangedDelegate(NewState);    
        }

    
        public IKDPhoneEvents_OnToneDetectedEventHandler
              m_OnToneDetectedDelegate;
        public void OnToneDetected(int wParam, int lParam) {
            if (m_OnToneDetectedDelegate != null)
                m_OnToneDetectedDelegate(wParam, lParam);    
        }

    
        public IKDPhoneEvents_OnCallInfoEventHandler
              m_OnCallInfoDelegate;
        /// <summary>
        /// How and Number are forwarded exactly as given, including a null Number.
        /// </summary>
        public void OnCallInfo(TxTypeOfInfo How, string Number, int dwParam1, int dwParam2) {
            if (m_OnCallInfoDelegate != null)
                m_OnCallInfoDelegate(How, Number, dwParam1, dwParam2);    
        }

    
        public IKDPhoneEvents_OnCallStateEventHandler
              m_OnCallStateDelegate;
        /// <summary>
        /// OnCallState and OnConsultCallState have the same shape but use separate enums,
        /// TxCallState and TxConsultCallState, and separate fields.
        /// </summary>
        public void OnCallState(TxCallState NewState, int dwParam1, int dwParam2, int dwParam3) {
            if (m_OnCallStateDelegate != null)
                m_OnCallStateDelegate(NewState, dwParam1, dwParam2, dwParam3);    
        }

    
        public IKDPhoneEvents_OnCalledIDEventHandler
              m_OnCalledIDDelegate;
        public void OnCalledID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason) {
            if (m_OnCalledIDDelegate != null)
                m_OnCalledIDDelegate(dwParam1, bstrDisplayableAddress, bstrDisplayableName, dwReason);    
        }

    
        public IKDPhoneEvents_OnConsultCallStateEventHandler
              m_OnConsultCallStateDelegate;
        public void OnConsultCallState(TxConsultCallState NewState, int dwParam1, int dwParam2, int dwParam3) {
            if (m_OnConsultCallStateDelegate != null)
                m_OnConsultCallStateDelegate(NewState, dwParam1, dwParam2, dwParam3);    
        }

    
        public IKDPhoneEvents_OnExtDevHandSetChangedEventHandler
              m_OnExtDevHandSetChangedDelegate;
        /// <summary>
        /// The two external device events carry no arguments, so the handler learns only that the
        /// change happened.
        /// </summary>
        public void OnExtDevHandSetChanged() {
            if (m_OnExtDevHandSetChangedDelegate != null)
                m_OnExtDevHandSetChangedDelegate();    
        }

    
        public IKDPhoneEvents_OnExtDevAuxChangedEventHandler
              m_OnExtDevAuxChangedDelegate;
        public void OnExtDevAuxChanged() {
            if (m_OnExtDevAuxChangedDelegate != null)
                m_OnExtDevAuxChangedDelegate();    
        }

    
        public IKDPhoneEvents_OnHookStateEventHandler
              m_OnHookStateDelegate;
        public void OnHookState(bool State) {
            if (m_OnHookStateDelegate != null)
                m_OnHookStateDelegate(State);    
        }

    
        public IKDPhoneEvents_OnCallerIDEventHandler
              m_OnCallerIDDelegate;
        public void OnCallerID(int dwParam1, string bstrDisplayableAddress, string bstrDisplayableName, int dwReason) {
            if (m_OnCallerIDDelegate != null)
                m_OnCallerIDDelegate(dwParam1, bstrDisplayableAddress, bstrDisplayableName, dwReason);    
        }

    
        public IKDPhoneEvents_OnFaxToneDetectedEventHandler
              m_OnFaxToneDetectedDelegate;
        public void OnFaxToneDetected(int dwParam1) {
            if (m_OnFaxToneDetectedDelegate != null)
                m_OnFaxToneDetectedDelegate(dwParam1);    
        }

    
        public IKDPhoneEvents_OnDigitDetectedEventHandler
              m_OnDigitDetectedDelegate;
        /// <summary>
        /// bstrDigit is handed over as a string, so the handler receives whatever text the source
        /// sent, unparsed.
        /// </summary>
        public void OnDigitDetected(string bstrDigit, int dwParam1) {
            if (m_OnDigitDetectedDelegate != null)
                m_OnDigitDetectedDelegate(bstrDigit, dwParam1);    
        }

    
        public IKDPhoneEvents_OnBeforeDisconnectEventHandler
              m_OnBeforeDisconnectDelegate;
        public void OnBeforeDisconnect(int dwParam) {
            // The handler runs synchronously inside this call, so control returns to the source
            // only after the handler finishes.
            if (m_OnBeforeDisconnectDelegate != null)
                m_OnBeforeDisconnectDelegate(dwParam);    
        }

    
        public IKDPhoneEvents_OnLineStateEventHandler
              m_OnLineStateDelegate;
        public void OnLineState(TxLineState NewState, int dwParam) {
            if (m_OnLineStateDelegate != null)
                m_OnLineStateDelegate(NewState, dwParam);    
        }

        /// <summary>
        /// The constructor is internal, so only this assembly can create helpers. Every field is
        /// cleared here, which matches the fields' default values.
        /// </summary>
        internal IKDPhoneEvents_SinkHelper() {
            m_dwCookie = 0;
            m_OnControlEventsDelegate = null;
            m_OnTAPIEventDelegate = null;
            m_OnConnectedIDDelegate = null;
            m_OnRedirectingIDDelegate = null;
            m_OnRedirectionIDDelegate = null;
            m_OnExtPhoneChangedDelegate = null;
            m_OnToneDetectedDelegate = null;
            m_OnCallInfoDelegate = null;
            m_OnCallStateDelegate = null;
            m_OnCalledIDDelegate = null;
            m_OnConsultCallStateDelegate = null;
            m_OnExtDevHandSetChangedDelegate = null;
            m_OnExtDevAuxChangedDelegate = null;
            m_OnHookStateDelegate = null;
            m_OnCallerIDDelegate = null;
            m_OnFaxToneDetectedDelegate = null;
            m_OnDigitDetectedDelegate = null;
            m_OnBeforeDisconnectDelegate = null;
            m_OnLineStateDelegate = null;
        }

    }
}
