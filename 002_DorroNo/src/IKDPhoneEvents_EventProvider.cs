/*
 * Turns .NET event subscriptions on the phone component into COM connection-point sinks. The first
 * add looks up the IKDPhoneEvents connection point on the component. Every add advises a new
 * IKDPhoneEvents_SinkHelper that carries only its one delegate, and lists that helper with its
 * cookie. Every remove searches the list for a helper whose field for that event equals the
 * delegate, unadvises it, and releases the connection point once the list has emptied. All adds,
 * removes and the finalizer lock the provider instance; Dispose runs the finalizer's release at
 * once and then keeps the finalizer from running later.
 */
using System;

namespace DorroNo {
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Reflection;

    /// <summary>
    /// Advises one IKDPhoneEvents sink per added handler on the phone's connection point and
    /// unadvises it on removal, as the wave editor's provider does for its events.
    /// </summary>
    internal sealed class
               IKDPhoneEvents_EventProvider
         : IKDPhoneEvents_Event, IDisposable {
        /// <summary>
        /// The component itself, cast once by the constructor; only Init asks it for a connection
        /// point.
        /// </summary>
        UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, shared by all nineteen events. It is null before the
        /// first add and after the last remove, and set whenever m_ConnectionPoint is set.
        /// </summary>
        ArrayList    m_aEventSinkHelpers;
        /// <summary>
        /// An add that finds this null calls Init, so after a full release the next add looks up
        /// the connection point again.
        /// </summary>
        UCOMIConnectionPoint m_ConnectionPoint;

        void Init() {
            UCOMIConnectionPoint tmp = null;
            // Interface id of IKDPhoneEvents.
            Guid iid = typeof(IKDPhoneEvents).GUID;

            // If the component has no such connection point, FindConnectionPoint throws; neither
            // field is then set, and the add that called Init fails before advising anything.
            m_ConnectionPointContainer.FindConnectionPoint(
                 ref  iid,
                      out tmp);

            // The connection point is stored before the list is created, and nothing between them
            // can throw, so the two fields are set together.
            m_ConnectionPoint
                 = tmp;
            m_aEventSinkHelpers
                 = new ArrayList();
        }

        public event IKDPhoneEvents_OnControlEventsEventHandler
                   OnControlEvents {
            add {
                lock (this) {
                    // Only the first add, or the first after a full release, runs Init; later adds
                    // reuse the stored connection point.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    // Each add makes a new helper, never shared between handlers or events.
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    // Each handler gets its own sink: adding the same delegate twice advises two
                    // helpers, and the component calls both.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    // The cookie stays on the helper because Unadvise, in remove and in the
                    // finalizer, needs exactly this value back.
                    helper.m_dwCookie = cookie;
                    helper.m_OnControlEventsDelegate
                             = value;
                    // The helper is listed only after Advise has succeeded, so every listed helper
                    // holds a cookie from a completed advise.
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    // A remove before any add, or after the last helper was removed, sees a null
                    // list, counts 0 and does nothing.
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // Delegate.Equals compares target and method, so a fresh delegate for the
                        // same method and object still matches. Helpers of other events hold null
                        // here and are skipped by the first test.
                        if ((helper.m_OnControlEventsDelegate != null)
                         && (helper.m_OnControlEventsDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // size was counted before RemoveAt, so 1 means the list is now empty:
                            // the connection point is released and both fields return to null.
                            if (size == 1) {
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Only the first match is removed, so a delegate added twice needs two
                            // removes, one per sink.
                            break;
                        }
                    }
                }
            }
        }

        public event IKDPhoneEvents_OnTAPIEventEventHandler
                   OnTAPIEvent {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    // If Advise throws, the helper never reaches the list and no cookie is kept; a
                    // connection point that Init has just found stays stored with an empty list.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnTAPIEventDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    // This count covers the helpers of all events, not only OnTAPIEvent's.
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnTAPIEventDelegate != null)
                         && (helper.m_OnTAPIEventDelegate.Equals(
                        value))) {
                            // Example: helpers for OnTAPIEvent and OnHookState are listed, so size
                            // is 2; removing this handler unadvises its sink but keeps the
                            // connection point for the other.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                Marshal.ReleaseComObject(
                                     m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // The loop breaks right after RemoveAt, so it never reads the shifted
                            // entries or an index past the shortened list.
                            break;
                        }
                    }
                }
            }
        }

        public event IKDPhoneEvents_OnConnectedIDEventHandler
                   OnConnectedID {
            add {
                lock (this) {
                    // DorroNoCtrl adds its fourth handler here, after OnCallState has already run
                    // Init, so this add only advises a new sink.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    // Advise hands the helper to the component as the sink; the out cookie
                    // identifies this one advise.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnConnectedIDDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // Only m_OnConnectedIDDelegate is compared, so a handler added to another
                        // event with the same signature, such as OnCallerID, is not found by this
                        // remove.
                        if ((helper.m_OnConnectedIDDelegate != null)
                         && (helper.m_OnConnectedIDDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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
        /// Add and remove work as for OnControlEvents, with m_OnRedirectingIDDelegate as the field
        /// that is set and compared.
        /// </summary>
        public event IKDPhoneEvents_OnRedirectingIDEventHandler
                   OnRedirectingID {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    // The new helper has only m_OnRedirectingIDDelegate set, so only
                    // OnRedirectingID's remove can find it again.
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnRedirectingIDDelegate
                             = value;
                    // The list now holds one more helper, and the remove below relies on that
                    // count to decide when to release.
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnRedirectingIDDelegate != null)
                         && (helper.m_OnRedirectingIDDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // Whether the connection point is released depends on all helpers in
                            // the list, not on this event's alone.
                            if (size == 1) {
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
        /// OnRedirectionID follows the same pattern, with m_OnRedirectionIDDelegate as its field.
        /// </summary>
        public event IKDPhoneEvents_OnRedirectionIDEventHandler
                   OnRedirectionID {
            add {
                // The lock spans the Advise call, so a concurrent add or remove on another thread
                // waits until this helper is listed with its cookie.
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnRedirectionIDDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnRedirectionIDDelegate != null)
                         && (helper.m_OnRedirectionIDDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // Example: one OnRedirectionID helper listed alone counts 1, so
                            // removing it releases the connection point, and the next add of any
                            // event runs Init again.
                            if (size == 1) {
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
        /// The handler receives TxExtPhoneState, an enumeration without named members, as the
        /// component's raw value.
        /// </summary>
        public event IKDPhoneEvents_OnExtPhoneChangedEventHandler
                   OnExtPhoneChanged {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // Adding null still advises a sink, but removing null finds nothing because
                    // the test below skips null fields, so that sink stays until the provider is
                    // finalized or disposed.
                    helper.m_OnExtPhoneChangedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnExtPhoneChangedDelegate != null)
                         && (helper.m_OnExtPhoneChangedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnToneDetectedEventHandler
                   OnToneDetected {
            add {
                lock (this) {
                    // A full cycle: adding A runs Init and lists A; adding B lists [A, B];
                    // removing A counts 2 and leaves [B]; removing B counts 1, releases the
                    // connection point and nulls both fields; the next add starts over with Init.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnToneDetectedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnToneDetectedDelegate != null)
                         && (helper.m_OnToneDetectedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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
        /// The handler gets TxTypeOfInfo, another enumeration without named members, plus the
        /// number as a string.
        /// </summary>
        public event IKDPhoneEvents_OnCallInfoEventHandler
                   OnCallInfo {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnCallInfoDelegate
                             = value;
                    // Helpers are appended, so the list order, and with it the finalizer's
                    // unadvise order, follows the order of the adds.
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    // An OnCallInfo remove with no OnCallInfo helper listed walks the whole list
                    // and changes nothing.
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnCallInfoDelegate != null)
                         && (helper.m_OnCallInfoDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnCallStateEventHandler
                   OnCallState {
            add {
                lock (this) {
                    // DorroNoCtrl's constructor adds here first of its four handlers, so on a
                    // fresh provider this add runs Init.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnCallStateDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // DorroNoCtrl keeps its provider private and removes none of its four
                        // handlers, so their helpers stay listed until the finalizer or Dispose
                        // unadvises them.
                        if ((helper.m_OnCallStateDelegate != null)
                         && (helper.m_OnCallStateDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // While DorroNoCtrl's four helpers are all listed, any single removal
                            // counts 4 and keeps the connection point.
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnCalledIDEventHandler
                   OnCalledID {
            add {
                lock (this) {
                    // DorroNoCtrl's third handler comes in here, advised as a separate sink beside
                    // its OnCallState and OnCallerID sinks.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnCalledIDDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnCalledIDDelegate != null)
                         && (helper.m_OnCalledIDDelegate.Equals(
                        value))) {
                            // RemoveAt works by index, not by value, so exactly the matched helper
                            // leaves even when another helper holds an equal delegate.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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
        /// The handler receives TxConsultCallState, an enumeration without named members, and three
        /// integers.
        /// </summary>
        public event IKDPhoneEvents_OnConsultCallStateEventHandler
                   OnConsultCallState {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // The delegate is stored after Advise returns, so the cookie and the delegate
                    // are both set before the helper is listed.
                    helper.m_OnConsultCallStateDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnConsultCallStateDelegate != null)
                         && (helper.m_OnConsultCallStateDelegate.Equals(
                        value))) {
                            // The helper is unadvised by its own cookie, and other helpers of this
                            // event keep their sinks.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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
        /// A parameterless event: its delegate carries nothing but the notification itself.
        /// </summary>
        public event IKDPhoneEvents_OnExtDevHandSetChangedEventHandler
                   OnExtDevHandSetChanged {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    // As in every add, the helper is advised before it is listed, so a throw here
                    // leaves the list as it was.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnExtDevHandSetChangedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // A handler that was added to another event is not found here, because
                        // only m_OnExtDevHandSetChangedDelegate is compared.
                        if ((helper.m_OnExtDevHandSetChangedDelegate != null)
                         && (helper.m_OnExtDevHandSetChangedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnExtDevAuxChangedEventHandler
                   OnExtDevAuxChanged {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // Only m_OnExtDevAuxChangedDelegate is set, and every other delegate field of
                    // this helper stays null.
                    helper.m_OnExtDevAuxChangedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // The null check comes first, so Equals is never called on an empty field
                        // of a helper advised for another event.
                        if ((helper.m_OnExtDevAuxChangedDelegate != null)
                         && (helper.m_OnExtDevAuxChangedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnHookStateEventHandler
                   OnHookState {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    // OnHookState passes a single bool; like every event here, it costs one sink
                    // per handler on the shared connection point.
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnHookStateDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnHookStateDelegate != null)
                         && (helper.m_OnHookStateDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
                                // ReleaseComObject drops the runtime wrapper's reference to the
                                // connection point, while m_ConnectionPointContainer is kept so
                                // that a later add can find the point again.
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

        public event IKDPhoneEvents_OnCallerIDEventHandler
                   OnCallerID {
            add {
                lock (this) {
                    // DorroNoCtrl's second handler arrives here; its sink is advised beside the
                    // OnCallState sink on the same connection point.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnCallerIDDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        // A handler with the same signature added to OnCalledID or OnConnectedID
                        // lives in a different field and is not matched here.
                        if ((helper.m_OnCallerIDDelegate != null)
                         && (helper.m_OnCallerIDDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnFaxToneDetectedEventHandler
                   OnFaxToneDetected {
            add {
                lock (this) {
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // Only the fax-tone field is set, so this helper can be found only by
                    // OnFaxToneDetected's remove.
                    helper.m_OnFaxToneDetectedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    // The count is read under the lock, so no add on another thread can grow the
                    // list between the count and the size == 1 test.
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnFaxToneDetectedDelegate != null)
                         && (helper.m_OnFaxToneDetectedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnDigitDetectedEventHandler
                   OnDigitDetected {
            add {
                lock (this) {
                    // The digit arrives as a string with one integer, and the add itself is the
                    // same as every other.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // A multicast delegate added in one call lives in one helper; only an equal
                    // multicast value removes it, not its parts one at a time.
                    helper.m_OnDigitDetectedDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnDigitDetectedDelegate != null)
                         && (helper.m_OnDigitDetectedDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnBeforeDisconnectEventHandler
                   OnBeforeDisconnect {
            add {
                lock (this) {
                    // Adds and removes for different events share this lock, so they run one at a
                    // time on a given provider.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnBeforeDisconnectDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnBeforeDisconnectDelegate != null)
                         && (helper.m_OnBeforeDisconnectDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // The unadvise uses the cookie stored when this same helper was
                            // advised, not the cookie of another event's helper.
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            if (size == 1) {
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

        public event IKDPhoneEvents_OnLineStateEventHandler
                   OnLineState {
            add {
                lock (this) {
                    // Like every add, this one reinitialises after a full release, even if that
                    // release came from another event's remove.
                    if (m_ConnectionPoint == null)
                        Init(); 
                    IKDPhoneEvents_SinkHelper helper = new
                            IKDPhoneEvents_SinkHelper();
                    int cookie;
                    m_ConnectionPoint.Advise(
                             helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnLineStateDelegate
                             = value;
                    m_aEventSinkHelpers.Add(helper);
                }
            }
            remove {
                lock (this) {
                    int size     = (m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count;
                    for (int index = 0; index < size; index++) {
                        IKDPhoneEvents_SinkHelper helper = 
                           (IKDPhoneEvents_SinkHelper)
                           m_aEventSinkHelpers[index];
                        if ((helper.m_OnLineStateDelegate != null)
                         && (helper.m_OnLineStateDelegate.Equals(
                        value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise
                                (helper.m_dwCookie);
                            // Its helper shares the one list with those of all other events, so
                            // removing it releases the connection point only when it was the last
                            // helper of any event.
                            if (size == 1) {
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

        public IKDPhoneEvents_EventProvider(
               object connectionPointContainer) {
            // No COM call happens until the first add, and a component that is not a connection
            // point container fails this cast with InvalidCastException.
            m_ConnectionPointContainer = 
                (UCOMIConnectionPointContainer)
                       connectionPointContainer;
        }

        ~IKDPhoneEvents_EventProvider() {
            // Locked like add and remove. If no handler was ever added, or the last was removed,
            // m_ConnectionPoint is null and Release returns at once.
            lock (this) {
                // Cookies are read from IKDPhoneEvents_SinkHelper entries, the only type the adds
                // above put in the list.
                EventProviderRelease.Release(m_ConnectionPoint, m_aEventSinkHelpers,
                    delegate(object helper) { return ((IKDPhoneEvents_SinkHelper)helper).m_dwCookie; });
            }
        }

        public void Dispose() {
            // Finalize is protected, so reflection runs the finalizer body now: each listed sink
            // is unadvised and the connection point is released.
            typeof(object).GetMethod("Finalize",
                BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(this, null);
            // Without this call, the garbage collector would run the same release again later.
            GC.SuppressFinalize(this);
        }
    }
}
