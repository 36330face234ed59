/*
 * Event argument types for realtime notifications. Each derives from EventArgs and has settable
 * properties that the raising code fills in. All of them except the server message args carry an
 * EventType (created, updated, deleted or unknown) together with what changed: an entity, progress
 * token args, error args or a token identity. The server message args carry only the message.
 */
using System;
using PsrApi.Data.Enums;

namespace PsrApi.Data
{
    public class PsrRealtimeEventServerMessageArgs : EventArgs
    {
        public PsrServerMessage ServerMessage { get; set; }
    }

    public class PsrRealtimeEventContainerChangedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrContainer Container { get; set; }
    }

    public class PsrRealtimeEventRoleChangedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrRole Role { get; set; }
    }

    public class PsrRealtimeEventUserChangedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrOrganisationUnitUser User { get; set; }
    }

    public class PsrRealtimeEventGroupChangedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrOrganisationUnitGroup Group { get; set; }
    }

    public class PsrRealtimeEventProgressStepArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrProgressTokenArgs ProgressToken { get; set; }
    }

    public class PsrRealtimeEventProgressExceptionArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrProgressTokenErrorArgs Error { get; set; }
    }

    public class PsrRealtimeEventProgressFinishedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        /// <summary>
        /// The finished event names its token only by this int identity, with no progress or error
        /// args.
        /// </summary>
        public int TokenIdentity { get; set; }
    }

    public class PsrRealtimeEventDataBindingChangedArgs : EventArgs
    {
        public PsrRealtimeEventType EventType { get; set; }
        public PsrDataBinding DataBinding { get; set; }
    }
}
