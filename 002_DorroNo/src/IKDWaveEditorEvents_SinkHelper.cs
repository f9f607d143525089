/*
 * Receives IKDWaveEditorEvents calls from a COM object and forwards each to a delegate field.
 * IKDWaveEditorEvents_EventProvider creates one helper per added handler and sets only that
 * event's field and m_dwCookie; methods whose field is null simply return.
 */
namespace DorroNo {
    /// <summary>
    /// ClassInterfaceType.None keeps COM from generating a class interface, so callers see the
    /// helper only through the event interface it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class
              IKDWaveEditorEvents_SinkHelper : IKDWaveEditorEvents {
    
        /// <summary>
        /// Cookie returned by Advise, kept so the provider's remove can pass it to Unadvise.
        /// </summary>
        public int m_dwCookie;
    
        public IKDWaveEditorEvents_OnControlEventsEventHandler
              m_OnControlEventsDelegate;
        /// <summary>
        /// Id is passed through unchanged; no other method here carries data.
        /// </summary>
        public void OnControlEvents(int Id) {
            if (m_OnControlEventsDelegate != null)
                m_OnControlEventsDelegate(Id);    
        }

    
        public IKDWaveEditorEvents_OnEditChangeEventHandler
              m_OnEditChangeDelegate;
        public void OnEditChange() {
            if (m_OnEditChangeDelegate != null)
                m_OnEditChangeDelegate();    
        }

    
        public IKDWaveEditorEvents_OnSelectionChangeEventHandler
              m_OnSelectionChangeDelegate;
        public void OnSelectionChange() {
            if (m_OnSelectionChangeDelegate != null)
                m_OnSelectionChangeDelegate();    
        }

    
        public IKDWaveEditorEvents_OnPositionMaxChangeEventHandler
              m_OnPositionMaxChangeDelegate;
        public void OnPositionMaxChange() {
            if (m_OnPositionMaxChangeDelegate != null)
                m_OnPositionMaxChangeDelegate();    
        }

    
        public IKDWaveEditorEvents_OnPositionMinChangeEventHandler
              m_OnPositionMinChangeDelegate;
        public void OnPositionMinChange() {
            if (m_OnPositionMinChangeDelegate != null)
                m_OnPositionMinChangeDelegate();    
        }

    
        public IKDWaveEditorEvents_OnPositionChangeEventHandler
              m_OnPositionChangeDelegate;
        public void OnPositionChange() {
            if (m_OnPositionChangeDelegate != null)
                m_OnPositionChangeDelegate();    
        }

        /// <summary>
        /// Internal, so only code in this assembly, such as the provider, creates helpers. Every
        /// field starts cleared.
        /// </summary>
        internal IKDWaveEditorEvents_SinkHelper() {
            m_dwCookie = 0;
            m_OnControlEventsDelegate = null;
            m_OnEditChangeDelegate = null;
            m_OnSelectionChangeDelegate = null;
            m_OnPositionMaxChangeDelegate = null;
            m_OnPositionMinChangeDelegate = null;
            m_OnPositionChangeDelegate = null;
        }

    }
}
