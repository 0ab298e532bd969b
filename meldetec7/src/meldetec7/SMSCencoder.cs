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
        private TMultipartMessageParts MultipartMessageParts;
        private int FMessageID8Bit;
        private int FMessageID16Bit;

        public SMSCencoder()
        {
            MultipartMessageParts = new TMultipartMessageParts();
        }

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

        public EncodedMessage AddMessageToDecode(string Destination, string Originator, string Content, string UDH, EncodingEnum Encoding, [DefaultParameterValue("")] string ExtendedParameters)
        {
            int i, j, k , m, l, CommandLength = 0;
            int TagIdentifier = 0, TagTotalParts = 1, TagCurrentPart = 1;
            string tUD, UD ;
            PairTable IncomingMessage;
            bool SmppTlvsIsValid, PartsComplete;
            MessageBuilder extparml;
            byte[] SmppTlvs, parm = null;  
            EncodedMessage return_value = null;
            SmppTlvsIsValid = false;
            UD = "";

            // Can we shortcut ??  No Multipart here
            if (((UDH == null ) || ( UDH.Length <= 4 )) && ExtendedParameters == "")
            {
                return_value =  new NoDecodingNeededMessage(this);
            }
            else 
            {

                // check for SMPP segmentation TLVs
                extparml = new MessageBuilder(ExtendedParameters);
                if (extparml.HasKey("smpp.tlvs"))
                {
                    SmppTlvs = BinaryTextConverter.HexToBytes(extparml.GetValue("smpp.tlvs", ""));
                    i = 0;
                    l = 0;
                    while (SmsCommandReader(SmppTlvs, ref i, ref CommandLength, ref parm))
                    {
                        switch (CommandLength)
                        {
                            case 524:
                                if (parm != null && parm.Length >= 2)
                                {
                                    TagIdentifier = parm[0] * 256 + parm[1];
                                    l++;
                                }
                                break;
                            case 526:
                                if (parm != null && parm.Length >= 1)
                                {
                                    TagTotalParts = parm[0];
                                    l++;
                                }
                                break;
                            case 527:
                                if (parm != null && parm.Length >= 1)
                                {
                                    TagCurrentPart = parm[0];
                                    l++;
                                }
                                break;
                        }
                    }
                    SmppTlvsIsValid = (l == 3);
                }
                extparml = null;

                // No Multipart or complete UDH detected
                if ((SmppTlvsIsValid == false))
                    {
                    k = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 0, 2), -1);
                    i = 2;
                    l = 0;
                    while (true)
                    {
                        if ((i >= k * 2))
                        {
                            break;
                        }
                        j = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 0 + i, 2), -1);
                        m = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 2 + i, 2), -1);
                        if ((j == 0))
                        {
                            TagIdentifier = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 4 + i, 2), 0);
                            TagTotalParts = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 6 + i, 2), 0);
                            TagCurrentPart = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 8 + i, 2), 0);
                            SmppTlvsIsValid = true;
                            break;
                        } 
                        else
                        {
                            if ((j == 8))
                            {
                                TagIdentifier = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 4 + i, 4), 0);
                                TagTotalParts = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 8 + i, 2), 0);
                                TagCurrentPart = ConversionHelpers.ParseHexOrDefault(ConversionHelpers.Substring(UDH, 10 + i, 2), 0);
                                SmppTlvsIsValid = true;
                                break;
                            }
                        }
                        UD = UD + ConversionHelpers.Substring(UDH, i, (m + 2) * 2);
                        i = i + ((m + 2) * 2);
                    }
			    }

                // Part numbers outside the announced range cannot be reassembled
                if (TagTotalParts < 1 || TagCurrentPart < 1 || TagCurrentPart > TagTotalParts)
                {
                    return new NoDecodingNeededMessage(this);
                }

                // Build Query Key
                tUD = ConversionHelpers.ToText(TagIdentifier);
                if (Destination != "")
                {
                    tUD = tUD + "_" + Destination;
                }
                if (Originator != "")
                {
                    tUD = tUD + "_" + Originator;
                }

                // Find or add message parts object
                if (MultipartMessageParts.ContainsKey(tUD) == true) 
                {
                    if (MultipartMessageParts[tUD] is PairTable)
                    {
                        IncomingMessage = (PairTable)MultipartMessageParts[tUD];
                    } 
                    else 
                    {
                        IncomingMessage = new PairTable(TagTotalParts);
                        MultipartMessageParts[tUD] = IncomingMessage;
                    }
                } 
                else 
                {
                    IncomingMessage = new PairTable(TagTotalParts);
                    MultipartMessageParts[tUD] = IncomingMessage;
                }

                if (TagCurrentPart > IncomingMessage.Items.Length)
                {
                    return new NoDecodingNeededMessage(this);
                }

                // Save UD and Content
                if (UD.Length > 0)
                {
                    IncomingMessage.Items[TagCurrentPart - 1].Value = (UD.Length / 2).ToString("x2") + UD;
                } 
                else 
                {
                    IncomingMessage.Items[TagCurrentPart - 1].Value = "";
                }
                IncomingMessage.Items[TagCurrentPart - 1].Key = Content;

                // Check if message is complete
                PartsComplete = true;
                for (i = 0; i <= IncomingMessage.Items.Length - 1; i++)
                {
                    if (IncomingMessage.Items[i].Key == null)
                    {
                        PartsComplete = false;
                        break;
                    }
                }

                if ((PartsComplete == false) && (SmppTlvsIsValid == true))
                {
                    return_value = null;
                }
                else
                {
                    return_value = CheckFinished(IncomingMessage);
                    if (return_value != null)
                    {
                        MultipartMessageParts.Remove(tUD);
                    }
                }
            }

            return return_value;
        }


        public MultipartMessage EncodeMultipartMessage(SplitMethodEnum Method, string Content, string UDH, EncodingEnum Encoding, string ExtendedParameters)
        {
            return (new MultipartMessage(this, Method, Content, UDH, Encoding, false, ExtendedParameters));
        }


        public ServiceIndicationMessage EncodeServiceIndicationMessage(string HREF, string Title, string SIID)
        {
            return (new ServiceIndicationMessage(this, HREF, Title, SIID));
        }
        #endregion

        private bool SmsCommandReader(byte[] Buffer, ref int BufferOffset, ref int CommandIdentifier, ref byte[] Parameters)
        {
            int Itmp;
            bool returnValue = false;
            int i = (int)BufferOffset;
            byte[] b = (byte[])Buffer;
            if ((b != null))
            {
                if ((i >= 0) && (i + 4 <= ((System.Array)Buffer).Length))
                {
                    CommandIdentifier = ((int)Buffer[BufferOffset] * 256 + Buffer[BufferOffset + 1]);
                    BufferOffset = BufferOffset + 2;
                    Itmp = ((int)Buffer[BufferOffset] * 256 + Buffer[BufferOffset + 1]);
                    BufferOffset = BufferOffset + 2;
                    if (BufferOffset + Itmp <= ((System.Array)Buffer).Length)
                    {
                        ConversionHelpers.ResizeBuffer(ref Parameters, Itmp);
                        Parameters = ConversionHelpers.SliceBytes(Buffer, BufferOffset, Itmp);
                        BufferOffset += Itmp;
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }


    }
}
