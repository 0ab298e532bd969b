/*
 * Builds a service-indication push message from a link, a title and an identifier.
 * GetIndicationElement and GetWbxmlDocument build the body as a hex string of tokens and
 * null-terminated strings. ToParts puts a fixed header in front of the body and cuts the result
 * into SMS parts. Each part gets a UDH built on the fixed udhframe element, plus a concatenation
 * element when the message is split. FromParts does nothing, so this type only encodes.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace smsce
{
    namespace WAP
    {
        using meldetec;
        [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("B246B127-C217-48f4-8388-5F72950F40B0")]
        public class ServiceIndicationMessage : EncodedMessage, IServiceIndicationMessage
        {

            private string FHREF;
            private string FTitle;
            private string FService_Id;

            /// <summary>
            /// Stores the inputs and builds the parts at once; the class has no setters that would
            /// require a rebuild.
            /// </summary>
            protected internal ServiceIndicationMessage(SMSCencoder Owner, string aHREF, string aTitle, string aSIID) : base ( Owner )
            {
                FHREF = aHREF;
                FTitle = aTitle;
                FService_Id = aSIID;

                // create parts
                ToParts();
            }

            private string GetWbxmlDocument()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("02056a0045");
                sb.Append(GetIndicationElement());
                sb.Append("01");
                return sb.ToString();
            }

            /// <summary>
            /// Writes the element token, then the identifier attribute when present, then the link
            /// attribute when present. Each value is written as 03, its UTF-8 bytes in hex, and a
            /// 00 terminator. A final 01 closes the element.
            /// </summary>
            private string GetIndicationElement()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("c6");
                if (FService_Id != null && FService_Id.Length > 0) 
                {
                    sb.Append("11");
                    sb.Append("03");
                    try
                    {
                        sb.Append(HexDump(System.Text.Encoding.UTF8.GetBytes(FService_Id)));
                    } 
                    catch 
                    {
                        sb.Append(HexDump(System.Text.Encoding.ASCII.GetBytes(FService_Id)));
                    }
                    
                    sb.Append("00");
                }
                if (FHREF != null && FHREF.Length > 0)
                {
                    string href = FHREF;
                    if (href.StartsWith("http://www."))
                    {
                        sb.Append("0d");
                        href = href.Substring(11);
                    }
                    else if (href.StartsWith("https://www."))
                    {
                        sb.Append("0f");
                        href = href.Substring(12);
                    }
                    else if (href.StartsWith("http://"))
                    {
                        sb.Append("0c");
                        href = href.Substring(7);
                    }
                    else if (href.StartsWith("https://"))
                    {
                        sb.Append("0e");
                        href = href.Substring(8);
                    }
                    else
                    {
                        sb.Append("0b");
                    }
                    sb.Append("03");
                    try
                    {
                        sb.Append(HexDump(System.Text.Encoding.UTF8.GetBytes(href)));
                    }
                    catch
                    {
                        sb.Append(HexDump(System.Text.Encoding.ASCII.GetBytes(href)));
                    }
                    sb.Append("00");
                    sb.Append("08");
                    sb.Append("01");
                    sb.Append("03");
                    // The title is written only inside the link branch, so a message without a
                    // link carries no title.
                    byte[] title;
                    try
                    {
                        title = System.Text.Encoding.UTF8.GetBytes(Title);
                    } 
                    catch 
                    {
                        title = System.Text.Encoding.Default.GetBytes(Title);
                    }
                    sb.Append(HexDump(title));
                    sb.Append("00");
                }
                sb.Append("01");
                return sb.ToString();
            }

            /// <summary>
            /// Puts a fixed hex header in front of the body. A string of at most 266 hex characters
            /// becomes a single part; anything longer is cut into 256-character slices of 128
            /// octets each.
            /// </summary>
            protected internal override void ToParts()
            {
                this.FParts.Clear();
                string udhframe = "05040b8423f0";
                string udh;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("900601ae");
                sb.Append(GetWbxmlDocument());
                System.Collections.ArrayList parts = new System.Collections.ArrayList();
                if (sb.Length > 266)
                {
                    int max = sb.Length;
                    // For example, 600 characters give slices of 256, 256 and 88.
                    for (int i = 0; i < max; i = i + 256)
                    {
                        if (i + 256 < sb.Length)
                        {
                            parts.Add(sb.ToString().Substring(i, 256));
                        }
                        else
                        {
                            parts.Add(sb.ToString().Substring(i));
                        }
                    }
                    // The part count must fit in one octet, so more than 255 slices throws.
                    if (parts.Count > 255)
                    {
                        throw new Exception("meldetec: Rsulting message too big.");
                    }
                    string parts_count = parts.Count.ToString("x2");
                    // The reference is a random number from 10 to 98, written as its two decimal
                    // digits into the reference octet's two hex characters.
                    Int32 ID = new Random().Next(10, 99);
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // The leading 0b counts the 11 octets that follow: the 6-octet udhframe
                        // and a 5-octet element of 00 03, reference, total and index.
                        string udhFormat = "0b{0}0003{1}{2}{3}";
                        udh = string.Format(udhFormat, udhframe, ID.ToString().PadLeft(2, '0'), parts_count, (i + 1).ToString("x2"));
                        string content = parts[i].ToString();
                        FParts.Add (new MessagePart (udh,content) );
                    }
                }
                else
                {
                    // A single part needs no concatenation element; 06 is the length of udhframe's
                    // 6 octets.
                    FParts.Add (new MessagePart ( "06" + udhframe, sb.ToString()) );
                }
            }

            /// <summary>
            /// There is nothing to rebuild from the parts, because this message type is only
            /// encoded.
            /// </summary>
            protected internal override void FromParts()
            {
            }

            #region Interface

            public MessagePart[] Parts
            {
                get
                {
                    return GetMessageParts(); 
                }
            }

            public string HREF
            {
                get
                {
                    return FHREF;
                }
            }

            public string Title
            {
                get
                {
                    return FTitle;
                }
            }

            public string SIID
            {
                get
                {
                    return FService_Id;
                }
            }
            #endregion
        }
    }
}
