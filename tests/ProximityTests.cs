/*
 * Drives ProximityDeviceEvents through the default ProximityDevice, which the tests also use as
 * the peer. They check the "wParam,lParam" pairs left in each test's window queue and the NDEF
 * records the peer takes. Read from the expectations: IsAlive posts 0,1 while running and 0,0
 * after Exit, Exit posts 0,0, arrival posts 1,0, departure posts 2,0, a taken publication posts
 * 4,1 and a received record posts 5,1. Every test ends with Exit, after which, as the first test
 * shows, the peer's actions post nothing to that window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NdefLibrary.Ndef;
using ProximityDll_CS_AMS;
using Windows.Networking.Proximity;
using Xunit;

// Each test is a host with a window of its own; the stand-in device is shared, as the default device is.
public class ProximityTests
{
    struct MSG { public IntPtr hwnd; public uint message; public IntPtr wParam, lParam; public uint time; public int x, y; }

    [DllImport("user32.dll")]
    static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);

    static readonly ProximityDevice peer = ProximityDevice.GetDefault();

    /// <summary>The WM_NFC messages in the window's queue, as "wParam,lParam".</summary>
    static List<string> Posted(IntPtr window)
    {
        var posted = new List<string>();
        // Using 0x0DDF as both bounds leaves other messages queued, and a remove flag of 1 takes
        // out each message read, so a later call sees only newer posts.
        while (PeekMessage(out MSG msg, window, 0x0DDF, 0x0DDF, 1))
            posted.Add(msg.wParam + "," + msg.lParam);
        return posted;
    }

    /// <summary>
    /// A null type gives a record with no type bytes, which FromByteArray reads back with a null
    /// Type.
    /// </summary>
    static NdefRecord Record(string type, string payload) => new NdefRecord
    {
        TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
        Type = type == null ? null : Encoding.UTF8.GetBytes(type),
        Payload = Encoding.UTF8.GetBytes(payload),
    };

    static List<string> Records(byte[] message) => NdefMessage.FromByteArray(message)
        .Select(r => Encoding.UTF8.GetString(r.Type) + "=" + Encoding.UTF8.GetString(r.Payload)).ToList();

    [Fact]
    public void IsAliveAndExitPostTheDeviceState()
    {
        var window = new IntPtr(0x2001);
        var nfc = new ProximityDeviceEvents(window);
        Assert.True(nfc.IsAlive());
        nfc.StartPublish("uri", "didl", "1");
        nfc.Exit();
        // After Exit the earlier publication is gone, and the later StartPublish, ReponseDmr and
        // received record post nothing.
        Assert.Empty(peer.TakePublications());
        peer.Send("NDEF", new NdefMessage { Record("briveria/dmr", "a") }.ToByteArray());
        nfc.StartPublish("uri", "didl", "1");
        nfc.ReponseDmr("renderer");
        Assert.False(nfc.IsAlive());
        Assert.Equal(new[] { "0,1", "0,0", "0,0" }, Posted(window));
    }

    [Fact]
    public void ArrivalAndDepartureArePostedAndDepartureWithdrawsThePublication()
    {
        var window = new IntPtr(0x2002);
        var nfc = new ProximityDeviceEvents(window);
        nfc.StartPublish("uri", "didl", "1");
        peer.Arrive();
        peer.Depart();
        Assert.Empty(peer.TakePublications());
        nfc.Exit();
        Assert.Equal(new[] { "1,0", "2,0", "0,0" }, Posted(window));
    }

    [Fact]
    public void StartPublishSendsThreeRecordsOnce()
    {
        var window = new IntPtr(0x2003);
        var nfc = new ProximityDeviceEvents(window);
        nfc.StartPublish("http://media/a.mp3", "<DIDL-Lite/>", "42");
        Assert.Equal(new[] { "briveria/uri=http://media/a.mp3", "briveria/didl=<DIDL-Lite/>", "briveria/position=42" },
            Records(peer.TakePublications().Single()));
        // The device keeps a publication until StopPublishingMessage, so this empty second take
        // shows the sent publication was withdrawn after its transmitted handler ran.
        Assert.Empty(peer.TakePublications());
        nfc.StartPublish("u", "d", "p");
        nfc.StopPublish();
        // StopPublish withdraws the second publication before any take, so no second 4,1 is
        // posted.
        Assert.Empty(peer.TakePublications());
        nfc.Exit();
        Assert.Equal(new[] { "4,1", "0,0" }, Posted(window));
    }

    [Fact]
    public void ReponseDmrReplacesTheEarlierPublication()
    {
        var window = new IntPtr(0x2004);
        var nfc = new ProximityDeviceEvents(window);
        nfc.StartPublish("uri", "didl", "1");
        nfc.ReponseDmr("renderer");
        // Only the briveria/dmr message is left to take, because the earlier three-record
        // publication was withdrawn.
        Assert.Equal(new[] { "briveria/dmr=renderer" }, Records(peer.TakePublications().Single()));
        nfc.Exit();
        Assert.Equal(new[] { "4,1", "0,0" }, Posted(window));
    }

    [Fact]
    public void ReceivedRecordsOfTheSubscribedTypeArePosted()
    {
        var window = new IntPtr(0x2005);
        var nfc = new ProximityDeviceEvents(window);
        peer.Send("NDEF", new NdefMessage { Record("Briveria/Dmr", "a") }.ToByteArray());
        // Without StartSubscribe a briveria/dmr record is reported, and the type is compared
        // without regard to case.
        Assert.Equal(new[] { "5,1" }, Posted(window));
        peer.Send("NDEF", new NdefMessage { Record("briveria/uri", "a"), Record(null, "b"), Record("briveria/dmr", "c") }.ToByteArray());
        // A message whose first record is briveria/uri, followed by a typeless record and a
        // briveria/dmr one, is expected to post nothing.
        Assert.Empty(Posted(window));
        nfc.StartSubscribe("briveria/uri");
        peer.Send("NDEF", new NdefMessage { Record("briveria/dmr", "a"), Record("briveria/uri", "b") }.ToByteArray());
        // After StartSubscribe("briveria/uri"), one message holding both types posts a single 5,1.
        Assert.Equal(new[] { "5,1" }, Posted(window));
        nfc.StopSubscribe();
        peer.Send("NDEF", new NdefMessage { Record("briveria/uri", "a") }.ToByteArray());
        // After StopSubscribe even the subscribed type posts nothing.
        Assert.Empty(Posted(window));
        nfc.Exit();
    }
}
