/*
 * Builds outgoing multipart and service-indication messages, and reassembles incoming segmented
 * SMS. AddMessageToDecode reads segment information from SMPP TLVs or from the UDH. It files each
 * part in MultipartMessageParts under a key made from the reference, destination and originator.
 * It returns null until every part for that key is stored, then returns the message built by
 * CheckFinished. Messages without usable segment data come back at once as
 * NoDecodingNeededMessage. The two wrapping counters hand out references to the MultipartMessage
 * objects this class creates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using smsce.SMS;
using smsce.WAP;

namespace smsce
{
    using meldetec;
    using TMultipartMessageParts = Dictionary<string, object>;

    [ComVisible(true), Guid("DDE6EDF7-1779-40b4-BB13-460AC5B2EF06"), ClassInterface(ClassInterfaceType.None), ToolboxBitmap(typeof(SMSCencoder), "SMSCencoder"), DesignTimeVisible(true), ToolboxItem(true)]
    public class SMSCencoder : Component, ISMSCencoder
    {
        /// <summary>
        /// Parts waiting for reassembly, keyed by reference, destination and originator. An entry
        /// is removed only when its message is built.
        /// </summary>
        private TMultipartMessageParts MultipartMessageParts;
        /// <summary>
        /// Next references to hand out; both counters start at 0.
        /// </summary>
        private int FMessageID8Bit;
        private int FMessageID16Bit;

        public SMSCencoder()
        {
            MultipartMessageParts = new TMultipartMessageParts();
        }

        /// <summary>
        /// Turns a filled table into a message. With more than one slot it fills a reassembly
        /// MultipartMessage, using each slot's Value as UDH and Key as content, and lets FromParts
        /// join them. A one-slot table yields a NoDecodingNeededMessage.
        /// </summary>
        private EncodedMessage CheckFinished(PairTable IncomingMessage)
        {
            EncodedMessage rEncodedMessage = null;
            if (IncomingMessage.Items.Length != 1)
            {
                MultipartMessage rMultipartMessage = new MultipartMessage(this, IncomingMessage.Items.Length);
                for (int i = 0; i <= IncomingMessage.Items.Length - 1; i++)
                {
                    rMultipartMessage.FParts[i].FUDH = IncomingMessage.Items[i].Value;
                    rMultipartMessage.FParts[i].FContent = IncomingMessage.Items[i].Key;
                }
                rMultipartMessage.FromParts();
                rEncodedMessage = rMultipartMessage;
            }
            else
            {
                rEncodedMessage = new NoDecodingNeededMessage(this);
            }
            return rEncodedMessage;
        }

        /// <summary>
        /// Returns the current value, then advances it, wrapping 255 back to 0. References
        /// therefore run 0 to 255 and then repeat.
        /// </summary>
        protected internal int Get8BitMessageID()
        {
            int result = FMessageID8Bit;
            if (FMessageID8Bit == 255)
            {
                FMessageID8Bit = 0;
            }
            else
            {
                FMessageID8Bit++;
            }
            return result;
        }

        /// <summary>
        /// Works like Get8BitMessageID over the range 0 to 65535.
        /// </summary>
        protected internal int Get16BitMessageID()
        {
            int result = FMessageID16Bit;
            if (FMessageID16Bit == 65535)
            {
                FMessageID16Bit = 0;
            }
            else
            {
                FMessageID16Bit++;
            }
            return result;
        }

        #region Interface

        /// <summary>
        /// A null result means the part was stored but the message is not yet complete.
        /// </summary>
        public EncodedMessage AddMessageToDecode(string Destination, string Originator, string Content, string UDH, EncodingEnum Encoding, [DefaultParameterValue("")] string ExtendedParameters)
        {
            int i, elementId, udhLength , elementLength, tagCount, tag = 0;
            int TagIdentifier = 0, TagTotalParts = 1, TagCurrentPart = 1;
            string key, userData ;
            PairTable IncomingMessage;
            bool hasSegmentInfo, PartsComplete;
            MessageBuilder parameters;
            byte[] tlvs, value = null;  
            EncodedMessage result = null;
            hasSegmentInfo = false;
            userData = "";

            // Can we shortcut ??  No Multipart here
            if (((UDH == null ) || ( UDH.Length <= 4 )) && ExtendedParameters == "")
            {
                result =  new NoDecodingNeededMessage(this);
            }
            else 
            {

                // check for SMPP segmentation TLVs
                parameters = new MessageBuilder(ExtendedParameters);
                // SAR TLVs take priority over the UDH. 524, 526 and 527 are the decimal forms of
                // the 020c, 020e and 020f tags that GetSarTlvs writes for reference, total and
                // part number. The TLV data counts only when all three values were read.
                if (parameters.HasKey("smpp.tlvs"))
                {
                    tlvs = BinaryTextConverter.HexToBytes(parameters.GetValue("smpp.tlvs", ""));
                    i = 0;
                    tagCount = 0;
                    while (TryReadTlv(tlvs, ref i, ref tag, ref value))
                    {
                        switch (tag)
                        {
                            case 524:
                                if (value != null && value.Length >= 2)
                                {
                                    // The 2-octet reference is read high byte first; for example,
                                    // 01 02 gives 258.
                                    TagIdentifier = value[0] * 256 + value[1];
                                    tagCount++;
                                }
                                break;
                            case 526:
                                if (value != null && value.Length >= 1)
                                {
                                    TagTotalParts = value[0];
                                    tagCount++;
                                }
                                break;
                            case 527:
                                if (value != null && value.Length >= 1)
                                {
                                    TagCurrentPart = value[0];
                                    tagCount++;
                                }
                                break;
                        }
                    }
                    hasSegmentInfo = (tagCount == 3);
                }

                // No Multipart or complete UDH detected
                if ((hasSegmentInfo == false))
                    {
                    // Walks the UDH in hex characters: the first octet is the total length, then
                    // each element is an id, a length and its data. A length that cannot be parsed
                    // becomes -1 and ends the walk at once.
                    udhLength = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 0, 2), -1);
                    i = 2;
                    tagCount = 0;
                    while (true)
                    {
                        if ((i >= udhLength * 2))
                        {
                            break;
                        }
                        elementId = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 0 + i, 2), -1);
                        elementLength = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 2 + i, 2), -1);
                        // Element 0 carries a 1-octet reference and element 8 a 2-octet one, each
                        // followed by total and part number; the first one found ends the walk.
                        // For example, 050003070302 gives reference 7, 3 parts, part 2.
                        if ((elementId == 0))
                        {
                            TagIdentifier = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 4 + i, 2), 0);
                            TagTotalParts = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 6 + i, 2), 0);
                            TagCurrentPart = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 8 + i, 2), 0);
                            hasSegmentInfo = true;
                            break;
                        } 
                        else
                        {
                            if ((elementId == 8))
                            {
                                TagIdentifier = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 4 + i, 4), 0);
                                TagTotalParts = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 8 + i, 2), 0);
                                TagCurrentPart = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 10 + i, 2), 0);
                                hasSegmentInfo = true;
                                break;
                            }
                        }
                        // Other elements are kept, with their id and length, to become the part's
                        // UDH. Each step is (length + 2) octets, which is twice that in hex
                        // characters.
                        userData = userData + ConversionHelpers.Substring(UDH, i, (elementLength + 2) * 2);
                        i = i + ((elementLength + 2) * 2);
                    }
			    }

                // A message without segment information, or with part numbers outside the announced range, cannot be reassembled
                if (!hasSegmentInfo || TagTotalParts < 1 || TagCurrentPart < 1 || TagCurrentPart > TagTotalParts)
                {
                    return new NoDecodingNeededMessage(this);
                }

                // Build Query Key
                key = ConversionHelpers.ToText(TagIdentifier);
                // Destination and originator are added when they are non-empty, so equal
                // references from different parties are stored apart.
                if (Destination != "")
                {
                    key = key + "_" + Destination;
                }
                if (Originator != "")
                {
                    key = key + "_" + Originator;
                }

                // Find or add message parts object
                if (MultipartMessageParts.ContainsKey(key) == true) 
                {
                    // An entry under this key that is not a table is replaced by a new table.
                    if (MultipartMessageParts[key] is PairTable)
                    {
                        IncomingMessage = (PairTable)MultipartMessageParts[key];
                    } 
                    else 
                    {
                        // The table size is fixed by the total announced in the first part seen
                        // for this key.
                        IncomingMessage = new PairTable(TagTotalParts);
                        MultipartMessageParts[key] = IncomingMessage;
                    }
                } 
                else 
                {
                    IncomingMessage = new PairTable(TagTotalParts);
                    MultipartMessageParts[key] = IncomingMessage;
                }

                // A later part whose number is beyond the table size is not stored, and is passed
                // back undecoded.
                if (TagCurrentPart > IncomingMessage.Items.Length)
                {
                    return new NoDecodingNeededMessage(this);
                }

                // Save userData and Content
                if (userData.Length > 0)
                {
                    IncomingMessage.Items[TagCurrentPart - 1].Value = (userData.Length / 2).ToString("x2") + userData;
                } 
                else 
                {
                    IncomingMessage.Items[TagCurrentPart - 1].Value = "";
                }
                IncomingMessage.Items[TagCurrentPart - 1].Key = Content;

                // Check if message is complete
                PartsComplete = true;
                // The message is complete when every slot has content; slots not yet received have
                // a null Key.
                for (i = 0; i <= IncomingMessage.Items.Length - 1; i++)
                {
                    if (IncomingMessage.Items[i].Key == null)
                    {
                        PartsComplete = false;
                        break;
                    }
                }

                if ((PartsComplete == false) && (hasSegmentInfo == true))
                {
                    result = null;
                }
                else
                {
                    // The entry is dropped once the message is built, so the next part with the
                    // same key starts a new table.
                    result = CheckFinished(IncomingMessage);
                    if (result != null)
                    {
                        MultipartMessageParts.Remove(key);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// New messages start with 16-bit references. Callers can switch to 8-bit through
        /// Reference8Bit, which rebuilds the parts.
        /// </summary>
        public MultipartMessage EncodeMultipartMessage(SplitMethodEnum Method, string Content, string UDH, EncodingEnum Encoding, string ExtendedParameters)
        {
            return (new MultipartMessage(this, Method, Content, UDH, Encoding, false, ExtendedParameters));
        }


        public ServiceIndicationMessage EncodeServiceIndicationMessage(string HREF, string Title, string SIID)
        {
            return (new ServiceIndicationMessage(this, HREF, Title, SIID));
        }
        #endregion

        /// <summary>
        /// Reads one TLV at offset, with a 2-octet big-endian tag and length, and moves offset past
        /// it. It returns false when fewer than four header octets remain or the value would run
        /// past the end, which ends the caller's loop. For example, 02 0e 00 01 03 gives tag 526,
        /// value {03}, and advances offset by 5.
        /// </summary>
        private bool TryReadTlv(byte[] data, ref int offset, ref int tag, ref byte[] value)
        {
            int length;
            bool result = false;
            int start = offset;
            if ((data != null))
            {
                if ((start >= 0) && (start + 4 <= data.Length))
                {
                    tag = (data[offset] * 256 + data[offset + 1]);
                    offset = offset + 2;
                    length = (data[offset] * 256 + data[offset + 1]);
                    offset = offset + 2;
                    if (offset + length <= data.Length)
                    {
                        ConversionHelpers.ResizeBuffer(ref value, length);
                        value = ConversionHelpers.SliceBytes(data, offset, length);
                        offset += length;
                        result = true;
                    }
                }
            }
            return result;
        }


    }
}
