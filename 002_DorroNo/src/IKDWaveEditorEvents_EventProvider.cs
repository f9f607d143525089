/*
 * Connects .NET event handlers to a COM object's IKDWaveEditorEvents connection point. The
 * constructor only stores the container. The first add on any of the six events calls Init, which
 * looks up the connection point by the interface GUID and creates the shared helper list. Each add
 * builds a new IKDWaveEditorEvents_SinkHelper with just one delegate field set, advises it, and
 * keeps it in the list with its cookie. Each remove finds the first helper whose field for that
 * event equals the handler and unadvises it. When that helper was the last one for any event,
 * remove releases the connection point, so the next add starts over.
 */
using System;

namespace DorroNo {
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Reflection;
 
    internal sealed partial class
               IKDWaveEditorEvents_EventProvider
         : IKDWaveEditorEvents_Event, IDisposable {
        //
        // Private data members
        //
        UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds every advised helper across all six events, in the order they were added. It is
        /// null before the first add and again after the last remove, so the count used for
        /// releasing covers all events together.
        /// </summary>
        ArrayList    m_aEventSinkHelpers;
        /// <summary>
        /// Set by Init and cleared when the last helper is removed. Add checks whether it is null
        /// to decide whether Init must run first.
        /// </summary>
        UCOMIConnectionPoint m_ConnectionPoint;
    
        //
        // Initialization functions
        //
        void Init() {
            // Receives the connection point through FindConnectionPoint's out argument before it
            // is stored in the field.
            UCOMIConnectionPoint tmp = null;
            // The GUID of the managed IKDWaveEditorEvents type tells the container which outgoing
            // interface to return a connection point for.
            Guid iid = typeof(IKDWaveEditorEvents).GUID;

            m_ConnectionPointContainer.FindConnectionPoint(
                 ref  iid,
                      out tmp);

            m_ConnectionPoint
                 = tmp;
            // Starts empty. Init runs only while m_ConnectionPoint is null, which happens before
            // the first add or after the last remove has also set this list to null.
            m_aEventSinkHelpers
                 = new ArrayList();
        }
    
    
        /// <summary>
        /// Each handler added here gets its own sink and its own Advise call. Adding the same
        /// delegate twice therefore gives two sinks and two calls per event, and one remove then
        /// detaches only one of them.
        /// </summary>
        public event IKDWaveEditorEvents_OnControlEventsEventHandler
                   OnControlEvents {
            add {
                // Locking on the provider serializes adds and removes for all six events, so two
                // of them cannot interleave their changes to Init, the list and the connection
                // point.
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    // Advise registers the helper with the COM object and returns the cookie that
                    // Unadvise needs later. The helper enters the list only after Advise returns,
                    // so if Advise throws, the helper is never listed.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // Only this event's field is set, so the helper forwards this event and
                    // ignores the other five when the COM object calls them.
                    helper.m_OnControlEventsDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    // The count is read once before the loop. A null list, before any add or after
                    // the last remove, gives 0, and the loop does nothing.
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // Delegate Equals compares target and method, so a new delegate built from
                        // the same object and method matches. Helpers made for other events have
                        // this field null and are skipped.
                        if ((helper.m_OnControlEventsDelegate != null)
                         && (helper.m_OnControlEventsDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise uses the cookie stored at add time to stop the COM object
                            // from calling this helper.
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // size still holds the count from before RemoveAt, so 1 means the list
                            // is now empty. For example, with helpers for OnEditChange and
                            // OnControlEvents, the first remove sees size 2 and keeps the
                            // connection point; the second sees size 1 and releases it.
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                // Clearing both fields makes the next add run Init again and makes
                                // a later remove see a count of 0.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            // Stopping at the first match keeps the index valid after RemoveAt
                            // shifts later items down. It also removes only one helper when the
                            // same handler was added more than once.
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same add and remove pattern as OnControlEvents, except that m_OnEditChangeDelegate is
        /// the field set on the helper and searched on removal.
        /// </summary>
        public event IKDWaveEditorEvents_OnEditChangeEventHandler
                   OnEditChange {
            add {
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnEditChangeDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // Matching reads only this event's field, so a delegate added to a
                        // different event is not found here even if it is the same delegate.
                        if ((helper.m_OnEditChangeDelegate != null)
                         && (helper.m_OnEditChangeDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same pattern, using m_OnSelectionChangeDelegate.
        /// </summary>
        public event IKDWaveEditorEvents_OnSelectionChangeEventHandler
                   OnSelectionChange {
            add {
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnSelectionChangeDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnSelectionChangeDelegate != null)
                         && (helper.m_OnSelectionChangeDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same pattern, using m_OnPositionMaxChangeDelegate.
        /// </summary>
        public event IKDWaveEditorEvents_OnPositionMaxChangeEventHandler
                   OnPositionMaxChange {
            add {
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnPositionMaxChangeDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnPositionMaxChangeDelegate != null)
                         && (helper.m_OnPositionMaxChangeDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same pattern, using m_OnPositionMinChangeDelegate.
        /// </summary>
        public event IKDWaveEditorEvents_OnPositionMinChangeEventHandler
                   OnPositionMinChange {
            add {
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnPositionMinChangeDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnPositionMinChangeDelegate != null)
                         && (helper.m_OnPositionMinChangeDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Same pattern, using m_OnPositionChangeDelegate.
        /// </summary>
        public event IKDWaveEditorEvents_OnPositionChangeEventHandler
                   OnPositionChange {
            add {
                lock (this) {
                    // Lazy init
                    if (m_ConnectionPoint == null)
                        Init(); 
                        
                    // Create new sink
                    IKDWaveEditorEvents_SinkHelper helper = new
                            IKDWaveEditorEvents_SinkHelper();
                    int cookie;
                    
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnPositionChangeDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDWaveEditorEvents_SinkHelper helper = 
                           (IKDWaveEditorEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnPositionChangeDelegate != null)
                         && (helper.m_OnPositionChangeDelegate.Equals(
                        value))) {
                            // Found the sink to remove
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // Removing last sink, so release CP
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
        }
    
        // Constructor caches ICPC
        public IKDWaveEditorEvents_EventProvider(
               object connectionPointContainer) {
            // The cast throws InvalidCastException when the object does not expose the connection
            // point container interface. Nothing else is set up until the first add.
            m_ConnectionPointContainer = 
                (UCOMIConnectionPointContainer)
                       connectionPointContainer;
        }
        
        // IDispose
        public void Dispose() {
            // Finalize is protected on object and C# cannot call it directly, so reflection looks
            // it up and invokes it on this instance.
            typeof(object).GetMethod("Finalize",
                BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(this, null);
            // Tells the collector not to finalize this instance later, since the finalization step
            // has just run through the call above.
            GC.SuppressFinalize(this);
        }

    }
}
