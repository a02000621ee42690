/*
 * Checks Obsaza.Utility against fixed inputs: the HMAC-SHA1 signature of a known message and key,
 * the fields ErrorResponse reads from a nested event reply, and both the fields and the OnParse
 * hook of ResponseParams. Each parse gets its own XmlReader over a string, built by Read.
 */
using System.IO;
using System.Xml;
using Obsaza.Utility;
using Xunit;

public class ObsazaTests
{
    static XmlReader Read(string xml) => XmlReader.Create(new StringReader(xml));

    /// <summary>
    /// The expected value is that Base64 with '/' written as %2F and '=' as %3D; the text is the
    /// first argument and the key the second.
    /// </summary>
    [Fact]
    public void SignsWithHmacSha1AsUpperCaseUrlEncodedBase64()
    {
        // RFC 2202, test case 2: Base64 7/zfauXrL6LSdBbV8YTfnCWafHk=
        Assert.Equal("7%2FzfauXrL6LSdBbV8YTfnCWafHk%3D", Crypto.doHMacSH1("what do ya want for nothing?", "Jefe"));
    }

    [Fact]
    public void ErrorResponseReadsItsFieldsAtAnyDepth()
    {
        var reply = new ErrorResponse();
        reply.Parse(Read("<event><eventcode>401</eventcode><eventtext>denied</eventtext><uatype>pc</uatype>"
            + "<call><callid>c1</callid><statuscode>2</statuscode><sessionid>s1</sessionid></call>"
            + "<net><nattype>full</nattype><tnltype>udp</tnltype></net>"
            + "<remote><remoteuserid>u2</remoteuserid><remotedeviceid>d2</remotedeviceid></remote></event>"));
        // The ten values are all different, so a field read from the wrong element would show up
        // as a mismatch.
        Assert.Equal(new[] { "401", "denied", "pc", "c1", "2", "s1", "full", "udp", "u2", "d2" },
            new[] { reply.ErrorCode, reply.ErrorText, reply.UaType, reply.CallId, reply.StatusCode, reply.SessionId,
                reply.Nattype, reply.Tnltype, reply.RemoteUserid, reply.RemoteDeviceid });
    }

    class HookedReply : ResponseParams
    {
        public int Hooked;
        /// <summary>
        /// Counts each call of the hook, so the test can see how often Parse reaches it.
        /// </summary>
        protected override void OnParse(XmlReader xmlReader) => Hooked++;
    }

    const string Reply = "<reply><status>{0}</status><authenticaid>a</authenticaid><curasusid>b</curasusid><cusid>c</cusid>"
        + "<userticket>d</userticket><deviceid>e</deviceid><deviceticket>f</deviceticket><portid>g</portid>"
        + "<anotherinit>h</anotherinit><translationid>i</translationid><callid>j</callid><userid>u</userid></reply>";

    [Fact]
    public void ResponseParamsReadsItsFieldsAndCallsTheHookOnUseridOnceStatusIsZero()
    {
        var reply = new HookedReply();
        reply.Parse(Read(string.Format(Reply, "0")));
        Assert.Equal(new[] { "0", "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" },
            new[] { reply.Status, reply.AuthenticaId, reply.CurasusId, reply.CusId, reply.UserTicket, reply.DeviceId,
                reply.DeviceTicket, reply.PortId, reply.Anotherinit, reply.Translationid, reply.CallId });
        Assert.Equal(1, reply.Hooked);

        var failed = new HookedReply();
        // The reply is the same template with status 1, so every field is still present, yet the
        // hook must not run.
        failed.Parse(Read(string.Format(Reply, "1")));
        Assert.Equal(0, failed.Hooked);
    }
}
