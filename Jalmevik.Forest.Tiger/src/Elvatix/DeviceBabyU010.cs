/*
 * Reads and writes a card id in block 0 of sector 15 of M1_S50 cards through the native MWRF32.DLL
 * reader functions. The reader handle lives in innerdevid: dev_id opens it when needed and reopens
 * it when a probe fails, resetDevice closes it, and the finalizer calls resetDevice. Each block
 * access runs the same steps: request, anticollision, select, key authentication, read or write,
 * then halt. Each step that fails raises VipDeviceException with a step code from 2 to 7, which
 * Read turns into a VipDeviceStatus. Read falls back from defaultKey to schemaKeyA, and Write
 * first rewrites the sector trailer and then writes the encoded id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Elvatix
{
    public class DeviceBabyU010 : VipDevice
    {
        const string DLLNAME = @"MWRF32.DLL";
        /// <summary>
        /// Card types that rf_request reports; readBlock and writeBlock accept only M1_S50 and fail
        /// with code 2 for any other type.
        /// </summary>
        enum CardType : short
        {
            UNKNOWN = 0x00,
            M1_S50 = 0x04,
            M1_S70 = 0x02,
            ML = 0x10,
        }
        /// <summary>
        /// This class passes ALL for every mode argument, in rf_request, rf_card and
        /// rf_authentication_key alike.
        /// </summary>
        enum RequestMode : byte
        {
            IDLE = 0x00,
            ALL = 0x01,
            SPECIFIED = 0x02,
        }
        
        /// <summary>
        /// Bound to the native rf_init; the returned device id counts as open only when it is
        /// positive.
        /// </summary>
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_init")]
        private static extern int rf_openusb();
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_exit")]
        private static extern short rf_closeusb(int devid);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_get_status")]
        private static extern short rf_get_status(int devid, byte[] buffer);
        /// <summary>
        /// Only dev_id calls this, as a check that an open handle still answers; a nonzero result
        /// makes dev_id reopen the reader.
        /// </summary>
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_srd_snr")]
        private static extern short rf_srd_snr(int devid, int len, byte[] buffer);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_beep")]
        private static extern short rf_beep(int devid, int xsec);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_card")]
        private static extern short rf_card(int devid, RequestMode mode, out int sn);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_request")]
        private static extern short rf_request(int devid, RequestMode mode, out CardType type);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_anticoll")]
        private static extern short rf_anticoll(int devid, byte bc, out int sn);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_select")]
        private static extern short rf_select(int devid, int sn, out byte size);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_authentication_key")]
        private static extern short rf_authentication_key(int devid, RequestMode mode, byte addr, byte[] key);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_read")]
        private static extern short rf_read(int devid, byte addr, byte[] data);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_write")]
        private static extern short rf_write(int devid, byte addr, byte[] data);
        [DllImport(@"MWRF32.DLL", EntryPoint = "rf_halt")]
        private static extern short rf_halt(int devid);

        /// <summary>
        /// sec_num is both the sector holding the id and the highest sector readBlock and
        /// writeBlock accept; the absolute block is sector*4+block, so 15*4+0 = 60 for the id and
        /// 63 for its trailer (block_num + 3).
        /// </summary>
        const int sec_num = 15;
        const int block_num = 0;

        /// <summary>
        /// defaultKey opens cards whose trailer has not been rewritten; schemaKeyA and schemaKeyB
        /// are the keys that Write puts into the trailer.
        /// </summary>
        private byte[] defaultKey = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        private byte[] schemaKeyA = ElvatixSchema.GetM1S5SchemaKeyA();
        private byte[] schemaKeyB = ElvatixSchema.GetM1S5SchemaKeyB();
        /// <summary>
        /// A value of zero or below means no open handle; dev_id and getDeviceStatus open one
        /// lazily, and resetDevice sets this back to 0.
        /// </summary>
        private int innerdevid = 0;

        /// <summary>
        /// If innerdevid is 0, the || short-circuits and skips the probe, so errcode stays 0; the
        /// error then reported is the probe's result only when an open handle stopped answering.
        /// </summary>
        private int dev_id 
        { 
            get 
            {
                int errcode = 0;
                if (innerdevid <= 0 || (errcode = rf_srd_snr(innerdevid, 16, new byte[16]))!=0) {
                    innerdevid = rf_openusb();
                    Debug.Print("rf_openusb: {0}", innerdevid);
                    VipDeviceException.Check(innerdevid > 0, 1, errcode, "无法连接读写器。");
                }
                return innerdevid; 
            } 
        }
        
        /// <summary>
        /// Releases the native handle if it is still open when the object is collected.
        /// </summary>
        ~DeviceBabyU010()
        {
            resetDevice();
        }

        /// <summary>
        /// One beep for success; on failure a second beep follows after a 100 ms pause.
        /// </summary>
        public override void Beep(bool okay)
        {
            CheckHashValue();

            int devid = dev_id;
            rf_beep(devid, 5);
            if (!okay && devid > 0) {
                System.Threading.Thread.Sleep(100);
                rf_beep(devid, 5);
            }
        }

        /// <summary>
        /// An authentication failure (code 5) with defaultKey is retried once with schemaKeyA; any
        /// other code is cast straight to VipDeviceStatus, so the step codes must match that enum's
        /// values.
        /// </summary>
        public override VipDeviceStatus Read(out string card_id)
        {
            CheckHashValue();

            card_id = null;            
            byte[] rdata = null;
            try
            {
                rdata = this.readBlock(sec_num, block_num, defaultKey);
            }
            catch (VipDeviceException ex)
            {
                if (ex.VipCode == 5) { 
                    //try to read id using schema
                    try
                    {
                        rdata = this.readBlock(sec_num, block_num, schemaKeyA);
                    }
                    catch (VipDeviceException ex1)
                    {
                        // If schemaKeyA is rejected as well, the result is KEY_DISMATCH rather
                        // than the raw code 5.
                        return ex1.VipCode == 5 ? VipDeviceStatus.KEY_DISMATCH : (VipDeviceStatus)ex1.VipCode;
                    }
                }
                else {
                    return (VipDeviceStatus)ex.VipCode;
                }
                
            }   
            
            // An empty result from decoding the block is reported as SCHEMA_UNKNOWN.
            card_id = ElvatixSchema.DecodeM1S5Block(rdata);
            if (card_id == string.Empty)
                return VipDeviceStatus.SCHEMA_UNKNOWN;
            else
                return VipDeviceStatus.OKAY;
        }

        public override VipDeviceStatus Write(string card_id)
        {
            CheckHashValue();

            // The trailer must be written while it still accepts defaultKey. After this write the
            // sector's keys are schemaKeyA and schemaKeyB, which is why the data write that
            // follows authenticates with schemaKeyA. Write catches nothing, so a card whose
            // trailer was already rewritten stops here with a code-5 exception.
            this.writeBlock(sec_num, block_num + 3, defaultKey, this.getVipCtrlBlock());
            byte[] wdata = ElvatixSchema.EncodeM1S5Block(card_id);
            this.writeBlock(sec_num, block_num, schemaKeyA, wdata);
            return VipDeviceStatus.OKAY;
        }


        /// <summary>
        /// Method names are matched case-insensitively through ToUpper. The args are cast by
        /// position, so wrong types raise InvalidCastException, and an unknown name throws
        /// NotImplementedException.
        /// </summary>
        public override object Invoke(string method, params object[] args)
        {
            CheckHashValue();

            switch (method.ToUpper())
            {
                case "GETDEVICEMODEL":
                    return this.getDeviceModel();
                case "GETDEVICESTATUS":
                    return this.getDeviceStatus();
                case "RESETDEVICE":
                    this.resetDevice();
                    return null;
                case "ERASESECTOR15":
                    this.eraseSector15();
                    return null;
                case "READBLOCK":    //SecId:int, BlockId:int, Key:byte[]
                    return this.readBlock((int)args[0], (int)args[1], args[2] as byte[]);
                case "WRITEBLOCK":   //SecId:int, BlockId:int, Key:byte[], Data
                    this.writeBlock((int)args[0], (int)args[1], args[2] as byte[], args[3] as byte[]);
                    return null;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// secnum must be 0..15 and blocknum 0..3; for example, sector 2 block 1 gives addr 9.
        /// </summary>
        private byte[] readBlock(int secnum, int blocknum, byte[] keya)
        {
            if (secnum < 0 || secnum > sec_num ||
                blocknum < 0 || blocknum > 0x03)
                throw new ArgumentOutOfRangeException();

            int devid = this.dev_id;
            byte addr = (byte)(secnum * 4 + blocknum);
            CardType card_type = CardType.UNKNOWN;
            // The card is requested again on every call, so a card taken away between calls fails
            // here with code 2.
            int errcode = rf_request(devid, RequestMode.ALL, out card_type);
            Debug.Print("rf_request: {0}, {1}", errcode, card_type);
            VipDeviceException.Check(errcode == 0 && card_type == CardType.M1_S50, 2, errcode, "无效卡片。");
            
            int card_sn = 0;
            errcode = rf_anticoll(devid, 0x00, out card_sn);
            Debug.Print("rf_anticoll: {0}, {1:x8}", errcode, card_sn);
            VipDeviceException.Check(errcode == 0, 3, errcode, "获取卡片序列号失败。");
            
            byte size;
            errcode = rf_select(devid, card_sn, out size);
            Debug.Print("rf_select: {0}, {1}", errcode, size);
            VipDeviceException.Check(errcode == 0, 4, errcode, "选卡失败。");

            // The key is checked against addr, the absolute block number, so the same key array
            // applies to every block of that sector.
            errcode = rf_authentication_key(devid, RequestMode.ALL, addr, keya);
            Debug.Print("rf_authentication_key: {0}", errcode);
            VipDeviceException.Check(errcode == 0, 5, errcode, "密码认证失败。");
           
            // rf_read fills exactly one 16-byte block.
            byte[] data = new byte[16];
            errcode = rf_read(devid, addr, data);
            Debug.Print("rf_read: {0}", errcode);
            VipDeviceException.Check(errcode == 0, 6, errcode, "读取数据失败。");

            // The halt result is only logged, so a halt failure does not discard data that was
            // already read.
            errcode = rf_halt(devid);
            Debug.Print("rf_halt: {0}", errcode);

            return data;
        }

        private void writeBlock(int secnum, int blocknum, byte[] keya, byte[] data)
        {
            if (secnum < 0 || secnum > sec_num || 
                blocknum < 0 || blocknum > 0x03)
                throw new ArgumentOutOfRangeException();
            // Data must fit in one 16-byte block; shorter data is padded below.
            if (data.Length > 16)
                throw new ArgumentOutOfRangeException();

            int devid = this.dev_id;
            byte addr = (byte)(secnum * 4 + blocknum);
            CardType card_type = CardType.UNKNOWN;
            int errcode = rf_request(devid, RequestMode.ALL, out card_type);
            Debug.Print("rf_request: {0}, {1}", errcode, card_type);
            VipDeviceException.Check(errcode == 0 && card_type == CardType.M1_S50, 2, errcode, "无效卡片。");

            int card_sn=0;
            errcode = rf_anticoll(devid, 0x00, out card_sn);
            Debug.Print("rf_anticoll: {0}, {1:x8}", errcode, card_sn);
            VipDeviceException.Check(errcode == 0, 3, errcode, "获取卡片序列号失败。");
          
            byte size;
            errcode = rf_select(devid, card_sn, out size);
            Debug.Print("rf_select: {0}, {1}", errcode, size);
            VipDeviceException.Check(errcode == 0, 4, errcode, "选卡失败。");

            errcode = rf_authentication_key(devid, RequestMode.ALL, addr, keya);
            Debug.Print("rf_authentication_key: {0}", errcode);
            VipDeviceException.Check(errcode == 0, 5, errcode, "密码认证失败。");

            byte[] data_16 = null;
            // Pads with zeros, so 10 bytes of data become a block whose bytes 10 to 15 are 0.
            if (data.Length < 16)
            {
                data_16 = new byte[16];
                data.CopyTo(data_16, 0);
            }
            else {
                data_16 = data;
            }
            errcode = rf_write(devid, addr, data_16);
            Debug.Print("rf_write: {0}", errcode);
            VipDeviceException.Check(errcode == 0, 7, errcode, "写入数据失败。");

            errcode = rf_halt(devid);
            Debug.Print("rf_halt: {0}", errcode);
        }

        /// <summary>
        /// Trailer layout: key A in bytes 0–5, four fixed bytes in 6–9 (the same as in
        /// getVipCtrlBlock), and key B in 10–15; this version uses defaultKey for both keys.
        /// </summary>
        private byte[] getDefaultCtrlBlock() {
            byte[] ctrldata = new byte[16];

            defaultKey.CopyTo(ctrldata, 0);
            ctrldata[6] = 0xFF;
            ctrldata[7] = 0x07;
            ctrldata[8] = 0x80;
            ctrldata[9] = 0x69;
            defaultKey.CopyTo(ctrldata, 10);

            return ctrldata;
        }

        /// <summary>
        /// Same layout with the schema keys; Write writes this block into the trailer at block 3.
        /// </summary>
        private byte[] getVipCtrlBlock()
        {
            byte[] ctrldata = new byte[16];

            schemaKeyA.CopyTo(ctrldata, 0);
            ctrldata[6] = 0xFF;
            ctrldata[7] = 0x07;
            ctrldata[8] = 0x80;
            ctrldata[9] = 0x69;
            schemaKeyB.CopyTo(ctrldata, 10);

            return ctrldata;
        }

        /// <summary>
        /// The rf_get_status result is only logged, so on failure this returns the untouched
        /// buffer, which decodes as 20 NUL characters.
        /// </summary>
        private object getDeviceModel()
        {
            byte[] sn = new byte[20];
            int errcode = rf_get_status(dev_id, sn);
            Debug.Print("rf_get_status: {0}, {1}", errcode, BitConverter.ToString(sn));
            return System.Text.Encoding.Default.GetString(sn);
        }

        /// <summary>
        /// Unlike dev_id, this never probes or throws. It returns "\nDEV\n&lt;id&gt;" if the reader
        /// cannot be opened, "+\n&lt;serial&gt;\n" when a card answers (serial 12345 gives
        /// "+\n12345\n"), and otherwise "\nWAIT\n&lt;error code&gt;".
        /// </summary>
        private object getDeviceStatus()//  (WorkStatus, Message, Data)
        {
            if (this.innerdevid <= 0)
            {
                Debug.Print("rf_openusb<check>: ...");
                innerdevid = rf_openusb();
                Debug.Print("rf_openusb<check>: {0}", innerdevid);
                if (this.innerdevid <= 0) return "\nDEV\n" + innerdevid.ToString();
            }

            int sn = 0;

            int errcode = rf_card(this.innerdevid, RequestMode.ALL, out sn);
            if (errcode == 0) return "+\n" + sn.ToString()+"\n";

            return "\nWAIT\n" + errcode.ToString();
        }

        /// <summary>
        /// innerdevid is always reset to 0, so the next dev_id access opens a new handle.
        /// </summary>
        private void resetDevice()
        {
            if (innerdevid > 0)
            {
                rf_closeusb(innerdevid);
            }
            Debug.Print("rf_closeusb: {0}", innerdevid);
            this.innerdevid = 0;
        }

        /// <summary>
        /// First the trailer is set back to default keys using schemaKeyA. A code-5 failure is
        /// ignored, because a trailer that already holds defaultKey rejects schemaKeyA. Blocks 0–2
        /// are then zeroed with defaultKey, and the loop stops before block 3 so the trailer is
        /// left as it is.
        /// </summary>
        private void eraseSector15()
        {
            int secnum = sec_num;
            byte[] zerodata = new byte[16];
            try {
                this.writeBlock(secnum, 3, schemaKeyA, this.getDefaultCtrlBlock());
            }
            catch (VipDeviceException e)
            {
                if(e.VipCode!=5)
                    throw;
            }
            
            for (int blockid = 0; blockid < 3; blockid++)
                this.writeBlock(secnum, blockid, this.defaultKey, zerodata);
        }
    }
}
