/*
 * Supplies WaitHandleHolder with a named EventWaitHandle for an application code by passing a
 * HandleCreator into the base constructor.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace EvneNo.Console
{
    public class EventWaitHandleHolder : WaitHandleHolder<EventWaitHandle>
    {
        private class HandleCreator : IHandleCreator
        {
            private readonly bool manual;
            public HandleCreator(bool manual) { this.manual = manual; }
            /// <summary>
            /// The reset mode comes from the flag given at construction. If the name already
            /// exists, the existing event is opened and createdNew is false.
            /// </summary>
            public EventWaitHandle Create(bool initialState, string name, out bool createdNew)
            {
                var security = new EventWaitHandleSecurity();
                var ruleEveryone = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);
                security.AddAccessRule(ruleEveryone);
                return new EventWaitHandle(initialState, manual ? EventResetMode.ManualReset : EventResetMode.AutoReset, name, out createdNew, security);
            }
        }

        /// <summary>
        /// The defaults give an unsignalled, manual-reset event.
        /// </summary>
        public EventWaitHandleHolder (ApplicationCode code, bool initialState = false, bool manual = true) : base(new HandleCreator (manual), code, initialState)
        {

        }
    }
}
