namespace TalvaBex.DeviceSession
{
    using System;
    using System.Collections.Generic;
    using CommunityToolkit.Mvvm.Messaging;
    using Messages;

    /// <summary>
    /// Sessions collection. Extends List. Its elements are SessionInfo.
    /// Sessions are identified by analog module id and stream id.
    /// Changes through the indexers update LastUpdateTimeTicks.
    /// </summary>
    public class SessionsCollection:List<SessionInfo>
    {
        private long lastUpdateTimeTicks = 0;
        /// <summary>
        /// Holds DateTime.Now.Ticks (100 ns units, local clock) of the last change made through the
        /// indexers, Add or Clear. Other List members such as Remove, Insert or AddRange don't
        /// update it.
        /// </summary>
        public long LastUpdateTimeTicks
        {
            get
            {
                return this.lastUpdateTimeTicks;
            }
            private set
            {
                if (this.lastUpdateTimeTicks != value)
                {
                    this.lastUpdateTimeTicks = value;
                }
            }
        }
        public object ExtraData { get; set; }

        /// <summary>
        /// General information about the sessions
        /// </summary>
        public GeneralSessionsInfo GeneralSessionsInfo { get; set; }

        /// <summary>
        /// Allows to get and set SessionInfo by its index. Updates lastUpdateTimeTicks.
        /// </summary>
        public new SessionInfo this[int index]
        {
            // An out-of-range index returns null instead of throwing.
            get
            {
                SessionInfo result = null;
                try
                {
                    result = base[index];
                }
                catch
                {
                    // ignored
                }
                return result;
            }
            // Assigning null removes the element at that index. Any exception is swallowed, and
            // the tick stamp then stays unchanged.
            set
            {
                try
                {
                    if (value == null)
                    {
                        RemoveAt(index);
                    }
                    else
                    {
                        base[index] = value;
                    }
                    this.LastUpdateTimeTicks = DateTime.Now.Ticks;
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Allows to get and set SessionInfo by its ids. Updates lastUpdateTimeTicks.
        /// </summary>
        public SessionInfo this[int analogModuleId, int streamId]
        {
            get {
                // Find returns the first match, so only one session per id pair is expected.
                return Find(s => s.AnalogModuleId == analogModuleId && s.StreamId == streamId);
            }
            set
            {
                SessionInfo session = Find(s => s.AnalogModuleId == analogModuleId && s.StreamId == streamId);
                if (session == null)
                {
                    // Null for an id pair with no session leaves the list as it is.
                    if (value == null) return;
                    // No session has this id pair yet, so the value is appended at the end.
                    base.Add(value);
                }
                else
                {
                    // Assigning the same instance again is a no-op and leaves LastUpdateTimeTicks
                    // unchanged.
                    if (session == value)
                    {
                        return;
                    }
                    else
                    {
                        if (value == null)
                        {
                            // Assigning null to an existing id pair removes that session.
                            Remove(session);
                        }
                        else
                        {
                            // Replaces the session in place, keeping its position in the list.
                            base[IndexOf(session)] = value;
                        }                     
                    }
                }
                this.LastUpdateTimeTicks = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Hidden method, use this[int analogModuleId, int streamId]
        /// </summary>
        /// <param name="sessionInfo">Session info</param>
        public new void Add(SessionInfo sessionInfo)
        {
            // Routing through the keyed indexer means a session with an existing id pair replaces
            // the old one instead of adding a duplicate. Calls made through a List<SessionInfo>
            // reference bypass this and use List.Add.
            this[sessionInfo.AnalogModuleId, sessionInfo.StreamId] = sessionInfo;
        }

        /// <summary>
        /// Clears the collection and notifies subscribers about the change.
        /// </summary>
        public new void Clear()
        {
            // This is the only member shown that sends SessionCollectionChangedMessage. Changes
            // made through the indexers only update the tick stamp.
            base.Clear();
            this.LastUpdateTimeTicks = DateTime.Now.Ticks;
            
            // Invoke runs synchronously on the dispatcher thread, so the caller blocks until
            // subscribers have handled the message.
            GlobalVariables.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new SessionCollectionChangedMessage(this));
            });
        }
    }
}
