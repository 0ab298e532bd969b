using System;
using System.Text;
using meldetec;
using smsce.SMS;
using System.Runtime.InteropServices;

namespace smsce.SMS
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("D1EE6689-9004-473d-9D27-D733E796D7A5")]
    public class MultipartMessage : EncodedMessage , IMultipartMessage
    {
        private SplitMethodEnum FSplitMethod;
        private string FContent;
        private string FUDH;
        private EncodingEnum FEncoding;
        private bool FReference8Bit;
        private int CIMDCoders;

        #region Constructor

        protected internal MultipartMessage(SMSCencoder Owner, SplitMethodEnum aSplitMethod, string aContent, string aUDH, EncodingEnum aEncoding, bool aReference8Bit, string ExtendedParameters )
            : base(Owner)
        {
            MessageBuilder extparml = new MessageBuilder (ConversionHelpers.EmptyIfNull(ExtendedParameters));
            if ( extparml.HasKey ( "smpp.smsc-encoding" )) 
            {
                CIMDCoders = 0;
                if ( ConversionHelpers.ToLowerText ( extparml.GetValue ( "smpp.smsc-encoding","" )) == "ia5" ) 
                {
                    CIMDCoders = 16;
                }
                else if ( ConversionHelpers.ToLowerText ( extparml.GetValue ( "smpp.smsc-encoding","" ))  == "iso-8859-1" ) 
                {
                    CIMDCoders= 32;
                }
                else if ( ConversionHelpers.ToLowerText ( extparml.GetValue ( "smpp.smsc-encoding","" ))  == "hp-roman-8" ) 
                {
                    CIMDCoders= 64;
                }
            } 
            else 
            {
                // Default
                CIMDCoders = 16;
            }
            
            if (aContent != null)
            {
                switch (aEncoding)
                {
                    case EncodingEnum.et7BitText:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.et8BitHexadecimal:
                        FContent = aContent;
                        break;
                    case EncodingEnum.etUCS2Text:
                        FContent = aContent;
                        break;
                    case EncodingEnum.etISO88591:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88595:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88598:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etWAPPushOrMMS:  
                        FContent = aContent;
                        break;
                }
            }
            else
            {
                FContent = "";
            }

            if (aUDH != null)
            {
                FUDH = aUDH;
            }
            else
            {
                FUDH = "";
            }

            FSplitMethod = aSplitMethod;
            FEncoding = aEncoding;
            FReference8Bit = aReference8Bit;

            // create parts
            ToParts();

            // get rid of the extended parameters object
            extparml = null;
            

        }

        protected internal MultipartMessage(SMSCencoder Owner, int aPartsNO) : base ( Owner )
        {
            
            FParts.Clear();
            for (int i = 0; i <= aPartsNO - 1; i++)
            {
                FParts.Add(new MessagePart("", ""));
            }
        }

        #endregion
        #region Private Methods

        private bool CheckSplitIsNecessary(string aUDH, string aMsg, EncodingEnum aEncoding)
        {
            int LenUDH = (aUDH != null ? aUDH.Length : 0) / 2;
            int LenMsg = (aMsg != null ? aMsg.Length : 0);
            switch (aEncoding)
            {
                case EncodingEnum.et7BitText:
                    LenMsg = (int)Math.Ceiling((double)LenMsg * 7 / 8);
                    break;
                case EncodingEnum.et8BitHexadecimal:
                    LenMsg = LenMsg / 2;
                    break;
                case EncodingEnum.etUCS2Text:
                    LenMsg = LenMsg * 2;
                    break;
                case EncodingEnum.etISO88591:
                    LenMsg = (int)Math.Ceiling((double)LenMsg * 7 / 8);
                    break;
                case EncodingEnum.etISO88595:
                    LenMsg = (int)Math.Ceiling((double)LenMsg * 7 / 8);
                    break;
                case EncodingEnum.etISO88598:
                    LenMsg = (int)Math.Ceiling((double)LenMsg * 7 / 8);
                    break;
                case EncodingEnum.etWAPPushOrMMS:
                    LenMsg = LenMsg / 2;
                    break;
            }
            return ((LenMsg + LenUDH > 140));
        }

        private string GetUDL(int Index, string UDH)
        {
            string[] UDHs = UDH.Split ( new Char[] {';'} );

            string retVal;
            if (UDHs.Length == 1)
            {
                retVal = UDHs[0];
            }
            else
            {
                if (UDHs.Length > Index)
                {
                    retVal = UDHs[Index];
                }
                else
                {
                    retVal = "";
                }
            }
            return retVal;
        }

        private string GetUDHFrameMethod1(int MessageID, int NoOfParts, int PartNo, bool Reference8Bit, string pUDH)
        {
            string rUDH;
            if (Reference8Bit)
            {
                rUDH = "00" + "03" + MessageID.ToString("x2") + NoOfParts.ToString("x2") + PartNo.ToString("x2");
            }
            else
            {
                rUDH = "08" + "04" + MessageID.ToString("x4") + NoOfParts.ToString("x2") + PartNo.ToString("x2");
            }
            string SYS_UDH = GetUDL(PartNo - 1, pUDH);
            rUDH = rUDH + ConversionHelpers.Substring(SYS_UDH, 2, SYS_UDH.Length - 2);
            return ((rUDH.Length / 2).ToString("x2") + rUDH);
        }

        private string GetUDHFrameMethod2(int MessageID, int NoOfParts, int PartNo)
        {
            
            string r = "020c" + "0002" + MessageID.ToString("x4") ;
            r = r + "020e" + "0001" + NoOfParts.ToString("x2");
            return r + "020f" + "0001" + PartNo.ToString("x2");
        }
        #endregion

        protected internal override void ToParts()
        {
            FParts.Clear();
            int MessageID = 0, MaxSize, NoOfParts, SplitIndex, PartSize;
            NoOfParts = 0;
            string rUDH, s, content, octetstream;
            byte[] octets = null;

            if (CheckSplitIsNecessary(GetUDL(0, FUDH), this.Content, this.Encoding) == true)
            {
                switch (FSplitMethod)
                {
                    // triple header split method
                    case SplitMethodEnum.smUDH:
                        MaxSize = 1;
                        if (FReference8Bit)
                        {
                            MessageID = FOwner.Get8BitMessageID();
                        }
                        else
                        {
                            MessageID = FOwner.Get16BitMessageID();
                        }
                        // calculate no. of parts 
                        NoOfParts = 0;
                        SplitIndex = 0;
                        MaxSize = 0;
                        do
                        {
                            s = GetUDL(NoOfParts, FUDH);
                            rUDH = GetUDHFrameMethod1(MessageID, 0, 1, FReference8Bit, s);
                            MaxSize = rUDH.Length / 2;
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize = 280 -  ( MaxSize * 2);
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - MaxSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - MaxSize) * 8 / 7 - 1;
                                    break;
                            }
                            SplitIndex = SplitIndex + PartSize;
                            NoOfParts = NoOfParts + 1;
                        }
                        while ( SplitIndex <= FContent.Length );

                        // create message parts
                        SplitIndex = 0;
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            s = GetUDL(i, FUDH);
                            rUDH = GetUDHFrameMethod1(MessageID, NoOfParts, i + 1, FReference8Bit, s);
                            MaxSize = rUDH.Length / 2;
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize =   280  - ( MaxSize * 2);
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - MaxSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - MaxSize) * 8 / 7 - 1;
                                    break;
                            }


                            octetstream = "";
                            content = ConversionHelpers.Substring(FContent, SplitIndex, PartSize);
                            SplitIndex = SplitIndex + PartSize;
                            switch (FEncoding)
                            {
                                case EncodingEnum.et7BitText:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88591:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88595:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88598:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                            }
                            FParts.Add(new MessagePart(rUDH, content,octetstream) );
 		                }
                        break;
                    // Double header method
                    case SplitMethodEnum.smSMPPsar:
                        
                        MessageID = FOwner.Get16BitMessageID();
                        MaxSize = 6;
                        // calculate no. of parts 
                        NoOfParts = 0;
                        SplitIndex = 0;
                        MaxSize = 0;
                        do
                        {
                            s = GetUDL(NoOfParts, FUDH);
                            rUDH = GetUDHFrameMethod1(MessageID, 0, 1, FReference8Bit, s);
                            MaxSize = rUDH.Length / 2;
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize = 280 - ( MaxSize * 2) ;
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - MaxSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - MaxSize) * 8 / 7 - 1;
                                    break;
                            }
                            SplitIndex = SplitIndex + PartSize;
                            NoOfParts = NoOfParts + 1;
                        }
                        while (SplitIndex <= FContent.Length);

                        // create message parts
                        SplitIndex = 0;
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            s = GetUDL(i, FUDH);
                            rUDH = s;
                            MaxSize = rUDH.Length / 2;
                            octetstream = "smpp.tlvs=" + GetUDHFrameMethod2(MessageID, NoOfParts, i + 1);
                            content = ConversionHelpers.Substring(FContent, SplitIndex, PartSize);
                            SplitIndex = SplitIndex + PartSize;
                            switch (FEncoding)
                            {
                                case EncodingEnum.et7BitText:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88591:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88595:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88598:
                                    content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                                    break;
                            }
                            FParts.Add(new MessagePart(rUDH, content,octetstream));
                        }
                        break;
                    case SplitMethodEnum.smSMPPpayload:

                        switch (FEncoding)
                        {
                            case EncodingEnum.et8BitHexadecimal:
                                PartSize = 131070;
                                break;
                            case EncodingEnum.etUCS2Text:
                                PartSize = 65534 / 2;
                                break;
                            default:
                                PartSize = 65535;
                                break;
                        }
                        NoOfParts = FContent.Length / PartSize;
                        if ((FContent.Length % PartSize) > 0)
                        {
                            NoOfParts++;
                        }
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            content = ConversionHelpers.Substring(FContent, i * PartSize, PartSize);
                            octetstream = "smpp.tlvs=0424";

                            switch (FEncoding)
                            {
                                case EncodingEnum.et7BitText:
                                    octets = BinaryTextConverter.GetCp1252Bytes(content);
                                    break;
                                case EncodingEnum.etISO88591:
                                    octets = BinaryTextConverter.GetCp1252Bytes(content);
                                    break;
                                case EncodingEnum.etISO88595:
                                    octets = BinaryTextConverter.GetCp1252Bytes(content);
                                    break;
                                case EncodingEnum.etISO88598:
                                    octets = BinaryTextConverter.GetCp1252Bytes(content);
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    octets = BinaryTextConverter.TextToUtf16Bytes(content);
                                    break;
                                case EncodingEnum.et8BitHexadecimal:
                                    octets = BinaryTextConverter.HexToBytes(content);
                                    break;
                                case EncodingEnum.etWAPPushOrMMS:
                                    octets = BinaryTextConverter.HexToBytes(content);
                                    break;
                            }

                            octetstream = octetstream + octets.Length.ToString("X4");
                            for (int j = 0; j <= octets.Length - 1; j++)
                            {
                                octetstream = octetstream + octets[j].ToString("X2");
                            }
                            FParts.Add(new MessagePart(FUDH, "", octetstream));
                        }
                        break;
                }
            } 
            else 
            {

                content = this.Content;
                switch (FEncoding)
                {
                    // Output should be preferred encoding
                    // Encode output according to prefered encoding
                    // e.g. UNICODE Text has HEX content in object (FContent == Content)
                    case EncodingEnum.et7BitText:
                        content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88591:
                        content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88595:
                        content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88598:
                        content = Gsm7Encoding.DecodeGsmString(content, CIMDCoders, GsmOptions.DoNotCheck);
                        break;
                }
                FParts.Add(new MessagePart(FUDH, content));
            }
        }

        protected internal override void FromParts()
        {
            FContent = "";
            for (int i = 0; i <= FParts.Count - 1; i++)
            {
                FContent = FContent + ((MessagePart)FParts[i]).Content;
            }
            if (((MessagePart)FParts[0]).UDH != null)
            {
                FUDH = ((MessagePart)FParts[0]).UDH;
            }
            else
            {
                FUDH = "";
            }
        }

        protected internal void SetReference8Bit(bool value)
        {
            FReference8Bit = value;
            ToParts();
        }

        #region Interface

        public MessagePart[] Parts
        {
            get
            {
                return GetMessageParts();
            }
        }


        public SplitMethodEnum Method
        {
            get
            {
                return FSplitMethod;
            }
        }

        public string Content
        {
            get
            {
                return FContent;
            }
        }

        public string UDH
        {
            get
            {
                return FUDH;
            }
        }

        public EncodingEnum Encoding
        {
            get
            {
                return FEncoding;
            }
        }

        public bool Reference8Bit
        {
            get
            {
                return FReference8Bit;
            }
            set
            {
                SetReference8Bit(value);
            }
        }
        #endregion
    }
}
