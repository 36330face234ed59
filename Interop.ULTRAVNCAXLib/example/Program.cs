// Plays the host's part: creates the viewer (here the stand-in), attaches handlers through the
// event provider as the runtime does for a real control, and drives the viewer.
using System;
using Interop.ULTRAVNCAXLib;
using UltraVncViewer;

var viewer = new StandInViewer();
IUltraVncAxObj control = viewer;
using (var provider = new _IUltraVncAxObjEvents_EventProvider(viewer))
{
    _IUltraVncAxObjEvents_Event events = provider;
    events.OnConnected += () => Console.WriteLine("OnConnected");
    events.OnDisconnected += reason => Console.WriteLine("OnDisconnected: " + reason);

    Console.WriteLine("Initialize -> " + control.Initialize("-connect localhost::5900"));
    control.Connect();
    Console.WriteLine("ExecuteCommand -> " + control.ExecuteCommand("status"));
    control.Disconnect();
}
// The provider is disposed: its sinks are detached and no event reaches the handlers any more.
control.Connect();
Console.WriteLine("done");
