/*
 * Defines the COM contract of the message encoder. One method takes addressed message content for
 * decoding and returns an EncodedMessage. Another splits content into a multipart message using a
 * chosen split method. A third builds a WAP Service Indication from an HREF, title and id.
 * IMessagePart is the read-only view of each resulting part.
 */
namespace smsce
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("71963ADF-9189-4da1-8EF5-127ECA242497")]
    public interface IMessagePart
    {
        string UDH { get; }
        string Content { get; }
        string ExtendedParameters { get; }
    }

    [ComVisible(true), Guid("F4CE4F7E-F828-4059-B726-AE85A8803053")]
    public interface ISMSCencoder
    {
        /// <summary>
        /// ExtendedParameters has an empty-string default in metadata, so COM callers may omit it.
        /// </summary>
        EncodedMessage AddMessageToDecode(string Destination, string Originator, string Content, string UDH, meldetec.EncodingEnum Encoding, [DefaultParameterValue("")] string ExtendedParameters);
        SMS.MultipartMessage EncodeMultipartMessage(SMS.SplitMethodEnum Method, string Content, string UDH, meldetec.EncodingEnum Encoding, string ExtendedParameters);
        WAP.ServiceIndicationMessage EncodeServiceIndicationMessage(string HREF, string Title, string SIID);
    }
}
