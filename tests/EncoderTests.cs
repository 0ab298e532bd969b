using System;
using System.Linq;
using meldetec;
using smsce;
using smsce.SMS;
using Xunit;

public class EncoderTests
{
    const string LongText = "The quick brown fox jumps over the lazy dog. The quick brown fox jumps over the lazy dog. The quick brown fox jumps over the lazy dog. The quick brown fox jumps over the lazy dog.";

    /// <summary>
    /// Joins every part's content, so comparing with the input shows that splitting neither drops
    /// nor repeats a character.
    /// </summary>
    static string Joined(MessagePart[] parts) => string.Concat(parts.Select(p => p.Content));

    [Fact]
    public void UdhSplitCarriesConcatenationHeaders()
    {
        var message = new SMSCencoder().EncodeMultipartMessage(SplitMethodEnum.smUDH, LongText, "", EncodingEnum.et7BitText, "");
        Assert.Equal(2, message.Parts.Length);
        Assert.Equal(LongText, Joined(message.Parts));
        // From character 10 on are the last two octets of the header: part count 02, then this
        // part's number 01.
        Assert.Equal("0201", message.Parts[0].UDH.Substring(10));
        // By default the concatenation header begins 060804; with Reference8Bit set it begins
        // 050003.
        Assert.StartsWith("060804", message.Parts[1].UDH);
        // Setting the flag after encoding still changes the headers of the parts already returned,
        // and leaves their text alone.
        message.Reference8Bit = true;
        Assert.Equal(LongText, Joined(message.Parts));
        Assert.All(message.Parts, p => Assert.StartsWith("050003", p.UDH));
    }

    [Fact]
    public void SarAndPayloadSplitsUseTlvs()
    {
        var encoder = new SMSCencoder();
        var sar = encoder.EncodeMultipartMessage(SplitMethodEnum.smSMPPsar, LongText, "", EncodingEnum.et7BitText, "");
        Assert.Equal(2, sar.Parts.Length);
        Assert.Equal(LongText, Joined(sar.Parts));
        // These are SMPP TLVs: sar_msg_ref_num with any reference, then sar_total_segments 2 and
        // sar_segment_seqnum 2.
        Assert.Matches("^smpp.tlvs=020c0002[0-9a-f]{4}020e000102020f000102$", sar.Parts[1].ExtendedParameters);
        var payload = encoder.EncodeMultipartMessage(SplitMethodEnum.smSMPPpayload, LongText, "", EncodingEnum.et7BitText, "");
        // message_payload (tag 0424) carries the whole text, so there is never a second part.
        Assert.Single(payload.Parts);
        Assert.StartsWith("smpp.tlvs=0424", payload.Parts[0].ExtendedParameters);
        string longer = LongText + LongText + LongText;
        // With SAR splitting the caller's UDH is copied onto every part unchanged, because the
        // concatenation data travels in TLVs.
        var withUdh = encoder.EncodeMultipartMessage(SplitMethodEnum.smSMPPsar, longer, "0605040B8423F0", EncodingEnum.et7BitText, "");
        Assert.Equal(longer, Joined(withUdh.Parts));
        Assert.All(withUdh.Parts, p => Assert.Equal("0605040B8423F0", p.UDH));
    }

    [Fact]
    public void ShortTextStaysOnePartAndUcs2AndHexSplitBySize()
    {
        var encoder = new SMSCencoder();
        Assert.Single(encoder.EncodeMultipartMessage(SplitMethodEnum.smUDH, "hello", "", EncodingEnum.et7BitText, "").Parts);
        // 100 characters at 66 per part give parts of 66 and 34.
        string ucs2 = new string('\u0416', 100);
        var parts = encoder.EncodeMultipartMessage(SplitMethodEnum.smUDH, ucs2, "", EncodingEnum.etUCS2Text, "").Parts;
        Assert.Equal(2, parts.Length);
        Assert.Equal(ucs2, Joined(parts));
        // Two full parts of 66 characters each make no third, empty part.
        Assert.Equal(2, encoder.EncodeMultipartMessage(SplitMethodEnum.smUDH, new string('\u0416', 132), "", EncodingEnum.etUCS2Text, "").Parts.Length);
        // 200 octets written as 400 hex characters need two parts.
        string hex = string.Concat(Enumerable.Repeat("0A", 200));
        parts = encoder.EncodeMultipartMessage(SplitMethodEnum.smUDH, hex, "", EncodingEnum.et8BitHexadecimal, "").Parts;
        Assert.Equal(2, parts.Length);
        Assert.Equal(hex, Joined(parts));
    }

    [Fact]
    public void DecodeJoinsUdhPartsInAnyOrder()
    {
        var sender = new SMSCencoder();
        var parts = sender.EncodeMultipartMessage(SplitMethodEnum.smUDH, LongText, "", EncodingEnum.et7BitText, "").Parts;
        var receiver = new SMSCencoder();
        // A part that leaves the message incomplete returns null and is kept pending.
        Assert.Null(receiver.AddMessageToDecode("111", "222", parts[1].Content, parts[1].UDH, EncodingEnum.et7BitText, ""));
        // A push without concatenation element, from the same sender, leaves the pending parts alone.
        Assert.IsType<NoDecodingNeededMessage>(receiver.AddMessageToDecode("111", "222", "push", "0605040B8423F0", EncodingEnum.et7BitText, ""));
        // The last missing part returns the whole message, even when the parts arrive out of
        // order.
        var whole = Assert.IsType<MultipartMessage>(receiver.AddMessageToDecode("111", "222", parts[0].Content, parts[0].UDH, EncodingEnum.et7BitText, ""));
        Assert.Equal(LongText, whole.Content);
        Assert.IsType<NoDecodingNeededMessage>(receiver.AddMessageToDecode("111", "222", "plain", "", EncodingEnum.et7BitText, ""));
    }

    [Fact]
    public void DecodeJoinsSarParts()
    {
        var parts = new SMSCencoder().EncodeMultipartMessage(SplitMethodEnum.smSMPPsar, LongText, "", EncodingEnum.et7BitText, "").Parts;
        var receiver = new SMSCencoder();
        // SAR parts carry no UDH; the receiver joins them from the TLVs in ExtendedParameters.
        Assert.Null(receiver.AddMessageToDecode("111", "222", parts[0].Content, "", EncodingEnum.et7BitText, parts[0].ExtendedParameters));
        var whole = Assert.IsType<MultipartMessage>(receiver.AddMessageToDecode("111", "222", parts[1].Content, "", EncodingEnum.et7BitText, parts[1].ExtendedParameters));
        Assert.Equal(LongText, whole.Content);
    }

    [Fact]
    public void ServiceIndicationCarriesWapPushPorts()
    {
        var encoder = new SMSCencoder();
        var si = encoder.EncodeServiceIndicationMessage("http://example.com/a", "Hello", "1");
        Assert.Single(si.Parts);
        // The port header comes back in lower case.
        Assert.Equal("0605040b8423f0", si.Parts[0].UDH);
        Assert.StartsWith("900601ae", si.Parts[0].Content);
        var longSi = encoder.EncodeServiceIndicationMessage("http://example.com/" + new string('a', 150), new string('T', 100), "1");
        Assert.True(longSi.Parts.Length > 1);
        Assert.All(longSi.Parts, p => Assert.Contains("0b8423f0", p.UDH));
        // A link that already has a scheme is kept in HREF exactly as given.
        Assert.Equal("http://www.example.com/a", encoder.EncodeServiceIndicationMessage("http://www.example.com/a", "Hello", "1").HREF);
        // A link without a scheme goes into the body as its characters in hex, followed by 00.
        Assert.Contains("0b03" + Hex("example.com/a") + "00", encoder.EncodeServiceIndicationMessage("example.com/a", "Hello", "1").Parts[0].Content);
        // 233 characters of link and title make a body of exactly two 128-octet parts.
        var twoParts = encoder.EncodeServiceIndicationMessage("http://example.com/" + new string('a', 121), new string('T', 100), "1");
        Assert.Equal(2, twoParts.Parts.Length);
        // Part count and number are hex octets of the UDH.
        var tenParts = encoder.EncodeServiceIndicationMessage("http://example.com/a", new string('T', 1200), "1");
        Assert.Equal(10, tenParts.Parts.Length);
        Assert.EndsWith("0a0a", tenParts.Parts[9].UDH);
    }

    /// <summary>
    /// Lower-case hex, two digits per character, so it fits only characters below 256.
    /// </summary>
    static string Hex(string text) => string.Concat(text.Select(c => ((int)c).ToString("x2")));
}
