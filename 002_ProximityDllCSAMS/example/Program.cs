/*
 * Runs ProximityDeviceEvents through one session in a fixed order: publishing, a peer arriving,
 * taking and answering, a renderer reply, subscribing and unsubscribing, departing and exiting.
 * After each step it prints what was posted to the window, and after the taking steps it also
 * prints what the device handed to the peer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using NdefLibrary.Ndef;
using ProximityDll_CS_AMS;
using Windows.Networking.Proximity;

// The host's part: a window handle, the library's calls, the peer's moves on the stand-in device, and
// each WM_NFC message that the window's queue receives.
class Program
{
    struct MSG { public IntPtr hwnd; public uint message; public IntPtr wParam, lParam; public uint time; public int x, y; }

    [DllImport("user32.dll")]
    static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);

    /// <summary>
    /// This handle is given to the library and also used as PeekMessage's window filter, so only
    /// messages posted for it are printed.
    /// </summary>
    static readonly IntPtr window = new IntPtr(0x1001);

    static void Main()
    {
        var nfc = new ProximityDeviceEvents(window);
        var peer = ProximityDevice.GetDefault();

        Step("IsAlive() returns " + nfc.IsAlive(), () => { });
        Step("StartPublish", () => nfc.StartPublish("http://localhost/song.mp3", "<DIDL-Lite/>", "42"));
        Step("peer arrives", peer.Arrive);
        Step("peer takes the publication", () => PrintTaken(peer));
        Step("peer sends a briveria/dmr record", () => peer.Send("NDEF", Dmr("renderer")));
        Step("ReponseDmr", () => nfc.ReponseDmr("http://localhost/renderer"));
        Step("peer takes the publication", () => PrintTaken(peer));
        Step("StartSubscribe(\"briveria/uri\"), peer sends briveria/dmr", () => { nfc.StartSubscribe("briveria/uri"); peer.Send("NDEF", Dmr("renderer")); });
        Step("StopSubscribe, peer sends briveria/dmr", () => { nfc.StopSubscribe(); peer.Send("NDEF", Dmr("renderer")); });
        Step("peer departs", peer.Depart);
        Step("Exit", nfc.Exit);
    }

    /// <summary>
    /// Builds one MIME record typed briveria/dmr with the text as its UTF-8 payload, serialized as
    /// the NDEF bytes the peer sends.
    /// </summary>
    static byte[] Dmr(string text) => new NdefMessage { new NdefRecord {
        TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
        Type = Encoding.UTF8.GetBytes("briveria/dmr"), Payload = Encoding.UTF8.GetBytes(text) } }.ToByteArray();

    static void Step(string name, Action action)
    {
        Console.WriteLine(name);
        action();
        // Filter bounds of 0 and 0 let every message through, and a remove flag of 1 takes each
        // one out, so the loop empties the queue and each step prints only what it caused.
        while (PeekMessage(out MSG msg, window, 0, 0, 1))
            Console.WriteLine("  WM_NFC 0x{0:X4}: wParam {1}, lParam {2}", msg.message, msg.wParam, msg.lParam);
    }

    static void PrintTaken(ProximityDevice peer)
    {
        foreach (var message in peer.TakePublications())
            foreach (var record in NdefMessage.FromByteArray(message))
                Console.WriteLine("  record {0}: {1}", Encoding.UTF8.GetString(record.Type), Encoding.UTF8.GetString(record.Payload));
    }
}
