/*
 * Describes a multipart SMS as its parts plus the original content, UDH and encoding.
 * Reference8Bit is the only writable member.
 */
namespace smsce.SMS
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("619CCCF6-DCE9-483c-969E-69DE2FABC3FD")]
    public interface IMultipartMessage
    {
        MessagePart[] Parts { get; }
        string Content { get; }
        string UDH { get; }
        meldetec.EncodingEnum Encoding { get; }
        bool Reference8Bit { get; set; }
    }

    /// <summary>
    /// The implicit values are smUDH 0, smSMPPsar 1 and smSMPPpayload 2.
    /// </summary>
    [ComVisible(true)]
    public enum SplitMethodEnum
    {
        smUDH,
        smSMPPsar,
        smSMPPpayload
    }
}
