using System;
using System.Collections.Generic;
using Interop.ULTRAVNCAXLib;
using UltraVncViewer;
using Xunit;

public class ViewerTests
{
    private readonly StandInViewer viewer = new StandInViewer();
    private readonly List<string> log = new List<string>();

    [Fact]
    public void EventsReachEachHandlerUntilRemovedOrDisposed()
    {
        var provider = new _IUltraVncAxObjEvents_EventProvider(viewer);
        _IUltraVncAxObjEvents_Event events = provider;
        _IUltraVncAxObjEvents_OnConnectedEventHandler a = () => log.Add("a"), b = () => log.Add("b");
        events.OnConnected += a;
        // Adding the same handler twice makes it fire twice per event.
        events.OnConnected += a;
        events.OnConnected += b;
        events.OnDisconnected += r => log.Add(r);
        viewer.Initialize("-connect localhost");
        viewer.Connect();
        viewer.Disconnect();
        Assert.Equal(new[] { "a", "a", "b", "disconnected from -connect localhost" }, log);

        log.Clear();
        // Removes one of the two registrations of a; removing a lambda that was never added leaves
        // OnDisconnected unchanged.
        events.OnConnected -= a;
        events.OnDisconnected -= r => { };
        viewer.Connect();
        viewer.Disconnect();
        // Sorting makes the check independent of the order in which the remaining handlers fire.
        log.Sort();
        Assert.Equal(new[] { "a", "b", "disconnected from -connect localhost" }, log);

        provider.Dispose();
        log.Clear();
        viewer.Connect();
        viewer.Disconnect();
        Assert.Empty(log);
    }

    [Fact]
    public void RemovingTheLastHandlerDetachesItBeforeTheRelease()
    {
        _IUltraVncAxObjEvents_Event events = new _IUltraVncAxObjEvents_EventProvider(viewer);
        _IUltraVncAxObjEvents_OnDisconnectedEventHandler d = r => log.Add(r);
        events.OnDisconnected += d;
        // The test expects removing the only handler to throw, and the handler to be detached
        // anyway, so the following Disconnect logs nothing.
        Assert.ThrowsAny<Exception>(() => events.OnDisconnected -= d);
        viewer.Disconnect();
        Assert.Empty(log);
    }
}
