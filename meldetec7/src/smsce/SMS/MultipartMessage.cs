/*
 * Splits an SMS body into parts that fit 140-octet payloads, or joins parts back into one body.
 * The first constructor normalises the content, GSM-encoding the text encodings through
 * Gsm7Encoding with an alphabet chosen from ExtendedParameters. It then calls ToParts, which
 * splits by SplitMethodEnum: a concatenation UDH per part, SMPP SAR TLVs in each part's extended
 * parameters, or one payload TLV per part. The second constructor only creates empty parts;
 * SMSCencoder fills them and then calls FromParts. Message references come from the owning
 * SMSCencoder's counters, so each split draws a new one.
 */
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
        /// <summary>
        /// Content in stored form: GSM-encoded text for the 7-bit and ISO encodings, the caller's
        /// string otherwise. The first constructor never leaves it null.
        /// </summary>
        private string FContent;
        /// <summary>
        /// Caller's UDH in hex. It may hold several UDHs separated by ';', one per part, as read by
        /// GetPartUDH.
        /// </summary>
        private string FUDH;
        private EncodingEnum FEncoding;
        /// <summary>
        /// True means 1-octet references and the 5-octet concatenation element; false means 2-octet
        /// references and the 6-octet element.
        /// </summary>
        private bool FReference8Bit;
        /// <summary>
        /// Alphabet code passed to Gsm7Encoding both when encoding and when decoding. Only the
        /// constructor sets it.
        /// </summary>
        private int FAlphabet;

        #region Constructor

        protected internal MultipartMessage(SMSCencoder Owner, SplitMethodEnum aSplitMethod, string aContent, string aUDH, EncodingEnum aEncoding, bool aReference8Bit, string ExtendedParameters )
            : base(Owner)
        {
            MessageBuilder parameters = new MessageBuilder (ConversionHelpers.EmptyIfNull(ExtendedParameters));
            // The value is compared in lower case: ia5 gives 16, iso-8859-1 gives 32, hp-roman-8
            // gives 64, and any other value gives 0. Without the key the alphabet is 16.
            if ( parameters.HasKey ( "smpp.smsc-encoding" )) 
            {
                FAlphabet = 0;
                if ( ConversionHelpers.ToLowerText ( parameters.GetValue ( "smpp.smsc-encoding","" )) == "ia5" ) 
                {
                    FAlphabet = 16;
                }
                else if ( ConversionHelpers.ToLowerText ( parameters.GetValue ( "smpp.smsc-encoding","" ))  == "iso-8859-1" ) 
                {
                    FAlphabet= 32;
                }
                else if ( ConversionHelpers.ToLowerText ( parameters.GetValue ( "smpp.smsc-encoding","" ))  == "hp-roman-8" ) 
                {
                    FAlphabet= 64;
                }
            } 
            else 
            {
                // Default
                FAlphabet = 16;
            }
            
            if (aContent != null)
            {
                // Text encodings are converted now, so the split sizes in ToParts count
                // GSM-encoded characters. Hex, UCS2 and WAP content is kept as given and sliced as
                // characters of that string.
                switch (aEncoding)
                {
                    case EncodingEnum.et7BitText:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.et8BitHexadecimal:
                        FContent = aContent;
                        break;
                    case EncodingEnum.etUCS2Text:
                        FContent = aContent;
                        break;
                    case EncodingEnum.etISO88591:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88595:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88598:
                        FContent = Gsm7Encoding.EncodeGsmString(aContent, FAlphabet, GsmOptions.DoNotCheck);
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

            // All three must be set before ToParts runs, because it reads every one of them.
            FSplitMethod = aSplitMethod;
            FEncoding = aEncoding;
            FReference8Bit = aReference8Bit;

            // create parts
            ToParts();
            

        }

        /// <summary>
        /// Reassembly constructor. It creates aPartsNO empty parts for SMSCencoder.CheckFinished to
        /// fill, and FromParts then sets Content and UDH. No split is made, and a count of zero or
        /// less creates no parts.
        /// </summary>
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

        /// <summary>
        /// Estimates the octet size of the given UDH plus the body, and reports whether the sum
        /// exceeds 140. 7-bit and ISO text counts ceil(n*7/8), hex strings n/2 and UCS2 n*2. For
        /// example, 160 characters of 7-bit text with no UDH give exactly 140, so no split; adding
        /// a 6-octet UDH makes 146 and forces one.
        /// </summary>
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

        /// <summary>
        /// Picks the UDH for one part from the ';'-separated list. A single entry applies to every
        /// part; otherwise entry Index is used, and parts past the end of the list get an empty
        /// UDH. For example, "A;B" gives A, then B, then nothing for the third part.
        /// </summary>
        private string GetPartUDH(int Index, string UDH)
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

        /// <summary>
        /// Builds a full UDH in three steps. First comes the concatenation element: 00 03 with a
        /// 1-octet reference, or 08 04 with a 2-octet one, each followed by the total and the part
        /// number. Next come the caller's elements without their own leading length octet. Finally
        /// the new total length is put in front. For example, 1-octet reference 7, 3 parts, part 2
        /// and no extra elements give 0003070302, which is 5 octets, so the result is 050003070302.
        /// </summary>
        private string GetConcatenationUDH(int MessageID, int NoOfParts, int PartNo, bool Reference8Bit, string UDH)
        {
            string udh;
            if (Reference8Bit)
            {
                udh = "00" + "03" + MessageID.ToString("x2") + NoOfParts.ToString("x2") + PartNo.ToString("x2");
            }
            else
            {
                udh = "08" + "04" + MessageID.ToString("x4") + NoOfParts.ToString("x2") + PartNo.ToString("x2");
            }
            string partUDH = GetPartUDH(PartNo - 1, UDH);
            udh = udh + ConversionHelpers.Substring(partUDH, 2, partUDH.Length - 2);
            return ((udh.Length / 2).ToString("x2") + udh);
        }

        /// <summary>
        /// Writes the reference, total and part number as three TLVs with 2-octet tags and lengths;
        /// the reference always takes two octets. For example, reference 5, 3 parts, part 1 gives
        /// 020c00020005020e000103020f000101. AddMessageToDecode reads these tags back as 524, 526
        /// and 527.
        /// </summary>
        private string GetSarTlvs(int MessageID, int NoOfParts, int PartNo)
        {
            
            string tlvs = "020c" + "0002" + MessageID.ToString("x4") ;
            tlvs = tlvs + "020e" + "0001" + NoOfParts.ToString("x2");
            return tlvs + "020f" + "0001" + PartNo.ToString("x2");
        }
        #endregion

        /// <summary>
        /// Rebuilds FParts from the current fields. It clears first because SetReference8Bit calls
        /// it again. Only the first UDH entry decides whether a split is needed.
        /// </summary>
        protected internal override void ToParts()
        {
            FParts.Clear();
            int MessageID = 0, UdhSize, NoOfParts, SplitIndex, PartSize;
            NoOfParts = 0;
            string udh, partUDH, content, extendedParameters;
            byte[] octets = null;

            if (CheckSplitIsNecessary(GetPartUDH(0, FUDH), this.Content, this.Encoding) == true)
            {
                switch (FSplitMethod)
                {
                    // triple header split method
                    case SplitMethodEnum.smUDH:
                        UdhSize = 1;
                        // Each split draws a new reference from the owner, so every rerun of
                        // ToParts gives the parts a new reference.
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
                        UdhSize = 0;
                        // Counting pass. It measures each part's UDH using placeholder total 0 and
                        // part 1, because the size does not depend on those values. It then
                        // advances by that part's capacity until the content is covered; the
                        // do-while always yields at least one part.
                        do
                        {
                            partUDH = GetPartUDH(NoOfParts, FUDH);
                            udh = GetConcatenationUDH(MessageID, 0, 1, FReference8Bit, partUDH);
                            UdhSize = udh.Length / 2;
                            // Capacity in characters of FContent. 8-bit hex stores two characters
                            // per octet, giving 280 minus twice the UDH. UCS2 gets half the free
                            // octets. GSM text gets the free octets times 8/7, minus one. For
                            // example, a 6-octet UDH gives 268 hex characters, 67 UCS2 characters
                            // or 152 GSM characters.
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize = 280 -  ( UdhSize * 2);
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - UdhSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - UdhSize) * 8 / 7 - 1;
                                    break;
                            }
                            // For example, 300 GSM characters at 152 per part: after the first
                            // part the index is 152, which is below 300; after the second it is
                            // 304, so there are two parts.
                            SplitIndex = SplitIndex + PartSize;
                            NoOfParts = NoOfParts + 1;
                        }
                        while ( SplitIndex < FContent.Length );

                        // create message parts
                        SplitIndex = 0;
                        // Build pass. It uses the same sizes, now with the real total and index,
                        // and slices FContent in order.
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            partUDH = GetPartUDH(i, FUDH);
                            udh = GetConcatenationUDH(MessageID, NoOfParts, i + 1, FReference8Bit, partUDH);
                            UdhSize = udh.Length / 2;
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize =   280  - ( UdhSize * 2);
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - UdhSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - UdhSize) * 8 / 7 - 1;
                                    break;
                            }


                            extendedParameters = "";
                            content = ConversionHelpers.Substring(FContent, SplitIndex, PartSize);
                            SplitIndex = SplitIndex + PartSize;
                            // GSM-encoded slices are decoded back, so each part holds text in the
                            // form the caller passed in. Hex and UCS2 slices stay as they are.
                            switch (FEncoding)
                            {
                                case EncodingEnum.et7BitText:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88591:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88595:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88598:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                            }
                            FParts.Add(new MessagePart(udh, content,extendedParameters) );
 		                }
                        break;
                    // Double header method
                    case SplitMethodEnum.smSMPPsar:
                        
                        // The SAR split always takes a 16-bit reference. The concatenation UDH
                        // below is only measured here to size the parts.
                        MessageID = FOwner.Get16BitMessageID();
                        UdhSize = 6;
                        // calculate no. of parts 
                        NoOfParts = 0;
                        SplitIndex = 0;
                        UdhSize = 0;
                        do
                        {
                            partUDH = GetPartUDH(NoOfParts, FUDH);
                            udh = GetConcatenationUDH(MessageID, 0, 1, FReference8Bit, partUDH);
                            UdhSize = udh.Length / 2;
                            switch (Encoding)
                            {
                                case EncodingEnum.et8BitHexadecimal:
                                    PartSize = 280 - ( UdhSize * 2) ;
                                    break;
                                case EncodingEnum.etUCS2Text:
                                    PartSize = (140 - UdhSize) / 2;
                                    break;
                                default:
                                    PartSize = (140 - UdhSize) * 8 / 7 - 1;
                                    break;
                            }
                            SplitIndex = SplitIndex + PartSize;
                            NoOfParts = NoOfParts + 1;
                        }
                        while (SplitIndex < FContent.Length);

                        // create message parts
                        SplitIndex = 0;
                        // Parts keep only the caller's per-part UDH; the segmentation goes into
                        // extended parameters as smpp.tlvs. Each slice uses the PartSize left over
                        // from the last counting step.
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            partUDH = GetPartUDH(i, FUDH);
                            udh = partUDH;
                            UdhSize = udh.Length / 2;
                            extendedParameters = "smpp.tlvs=" + GetSarTlvs(MessageID, NoOfParts, i + 1);
                            content = ConversionHelpers.Substring(FContent, SplitIndex, PartSize);
                            SplitIndex = SplitIndex + PartSize;
                            switch (FEncoding)
                            {
                                case EncodingEnum.et7BitText:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88591:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88595:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                                case EncodingEnum.etISO88598:
                                    content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                                    break;
                            }
                            FParts.Add(new MessagePart(udh, content,extendedParameters));
                        }
                        break;
                    // Payload split. Each part's body travels in one TLV with tag 0424 and a
                    // 2-octet length, which caps a part at 131070 hex characters, 32767 UCS2
                    // characters, or 65535 characters otherwise.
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
                        // Ceiling division. A body over 140 octets but under the cap still yields
                        // a single part here.
                        NoOfParts = FContent.Length / PartSize;
                        if ((FContent.Length % PartSize) > 0)
                        {
                            NoOfParts++;
                        }
                        for (int i = 0; i <= NoOfParts - 1; i++)
                        {
                            content = ConversionHelpers.Substring(FContent, i * PartSize, PartSize);
                            extendedParameters = "smpp.tlvs=0424";

                            // Converts the slice to octets for the TLV. GSM-encoded text goes
                            // through GetCp1252Bytes, UCS2 through TextToUtf16Bytes, and hex
                            // strings are parsed back into bytes.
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

                            // Appends the length as four uppercase hex digits, then each octet.
                            // For example, octets AB CD EF give smpp.tlvs=04240003ABCDEF.
                            extendedParameters = extendedParameters + octets.Length.ToString("X4");
                            for (int j = 0; j <= octets.Length - 1; j++)
                            {
                                extendedParameters = extendedParameters + octets[j].ToString("X2");
                            }
                            // The body exists only in the TLV, so the part's content is empty and
                            // the full UDH is repeated on every part.
                            FParts.Add(new MessagePart(FUDH, "", extendedParameters));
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
                        content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88591:
                        content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88595:
                        content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                    case EncodingEnum.etISO88598:
                        content = Gsm7Encoding.DecodeGsmString(content, FAlphabet, GsmOptions.DoNotCheck);
                        break;
                }
                FParts.Add(new MessagePart(FUDH, content));
            }
        }

        /// <summary>
        /// Joins the part contents in index order and takes the UDH from the first part only, so at
        /// least one part is needed. The joined content is stored as the parts hold it, with no GSM
        /// encoding step.
        /// </summary>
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

        /// <summary>
        /// Changing the reference size rebuilds the parts. When a split happens, that also draws a
        /// new reference from the owner.
        /// </summary>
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

        /// <summary>
        /// For the 7-bit and ISO encodings this returns the GSM-encoded string, not the text given
        /// to the constructor.
        /// </summary>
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

        /// <summary>
        /// Setting the value rebuilds the parts through SetReference8Bit.
        /// </summary>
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
