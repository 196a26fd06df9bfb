using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace BriteFen
{
    /// <summary>
    /// The configuration (XMLS) and calibration side of a device.
    /// </summary>
    public partial class DeviceParameters : IDisposable
    {
        private ct_device.SelsatiaDevice m_Device;

        /// <summary>
        /// When true, LoadXMLS_Conf refuses a file whose ID is not the device's hardware ID.
        /// </summary>
        private bool m_Chk_XMLSID;

        /// <summary>
        /// When false, Encrypt_file and Decrypt_file drop the DisplayName attributes they write.
        /// </summary>
        private bool m_Save_DisplayName = true;

        /// <summary>
        /// The loaded configuration as plain XML bytes (GetXmlsHash), null until one is loaded.
        /// </summary>
        private byte[] m_Xmls;

        /// <summary>
        /// An encrypted XMLS file starts with these 8 bytes, then the 16-byte IV, then the XML
        /// encrypted with AES-256-CBC (PKCS7) under the key of NewAes.
        /// </summary>
        private const string EncryptedMagic = "XMLSAES1";

        public DeviceParameters(ct_device.SelsatiaDevice p_Device)
        {
            m_Device = p_Device;
        }

        /// <summary>
        /// Loads an XMLS file, plain or encrypted, into the device's Parameters, HeadedParameters
        /// (at each entry's Index) and random-access parameters (entries with RandomAccess="1"),
        /// taking each entry's Value, or its Default when p_UseDefault. A missing, malformed or
        /// refused file returns false and changes nothing.
        /// </summary>
        public bool LoadXMLS_Conf(string p_FileName, bool p_UseDefault)
        {
            List<parameters.Parameter> loaded = new List<parameters.Parameter>();
            List<ct_device.RandomAccessParameter> access = new List<ct_device.RandomAccessParameter>();
            parameters.Parameter[] table = (parameters.Parameter[])m_Device.m_HeadedParameters.m_Parameters.Clone();
            byte[] xmls;
            uint id;
            try
            {
                xmls = Plain(File.ReadAllBytes(p_FileName));
                XmlElement root = Parse(xmls).DocumentElement;
                if (root.Name != "XMLS" || (m_Chk_XMLSID &&
                    (!parameters.Parameters.ToUInt(root.GetAttribute("ID"), out id) || id != m_Device.hardwareId)))
                {
                    return false;
                }
                foreach (XmlElement e in root.GetElementsByTagName("Parameter"))
                {
                    parameters.Parameter p = new parameters.Parameter();
                    p.Name = e.GetAttribute("Name");
                    p.Value = e.GetAttribute(p_UseDefault ? "Default" : "Value");
                    loaded.Add(p);
                    if (e.HasAttribute("Index"))
                    {
                        table[ushort.Parse(e.GetAttribute("Index"))] = p;
                    }
                    if (e.GetAttribute("RandomAccess") == "1")
                    {
                        ct_device.RandomAccessParameter r = new ct_device.RandomAccessParameter();
                        r.Name = p.Name;
                        r.Value = p.Value;
                        access.Add(r);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            m_Device.m_Parameters.m_Parameters = loaded;
            m_Device.m_HeadedParameters.m_Parameters = table;
            m_Device.m_RandomAccessParameters = access.Count > 0 ? access.ToArray() : null;
            m_Xmls = xmls;
            return true;
        }

        public bool get_m_Chk_XMLSID() { return m_Chk_XMLSID; }
        public void set_m_Chk_XMLSID(bool value) { m_Chk_XMLSID = value; }

        /// <summary>
        /// Hash of the loaded configuration's XML: type 0 MD5, 1 SHA1, 2 SHA256, 3 SHA384,
        /// 4 SHA512. *p_Count gets its length in bytes (0 for another type or before a load);
        /// p_Hash must hold 64 bytes.
        /// </summary>
        public unsafe void GetXmlsHash(int p_Type, int* p_Count, byte* p_Hash)
        {
            string[] names = { "MD5", "SHA1", "SHA256", "SHA384", "SHA512" };
            *p_Count = 0;
            if (m_Xmls == null || p_Type < 0 || p_Type >= names.Length)
            {
                return;
            }
            byte[] hash = HashAlgorithm.Create(names[p_Type]).ComputeHash(m_Xmls);
            Marshal.Copy(hash, 0, (IntPtr)p_Hash, hash.Length);
            *p_Count = hash.Length;
        }

        public bool get_m_Save_DisplayName() { return m_Save_DisplayName; }
        public void set_m_Save_DisplayName(bool value) { m_Save_DisplayName = value; }

        /// <summary>
        /// Writes an encrypted copy of the XMLS file beside it as p_FileName + ".enc" and returns
        /// that name.
        /// </summary>
        public string Encrypt_file(string p_FileName)
        {
            byte[] plain = Written(File.ReadAllBytes(p_FileName));
            using (Aes aes = NewAes())
            using (FileStream f = File.Create(p_FileName + ".enc"))
            {
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                f.Write(Encoding.ASCII.GetBytes(EncryptedMagic), 0, EncryptedMagic.Length);
                f.Write(aes.IV, 0, aes.IV.Length);
                f.Write(cipher, 0, cipher.Length);
            }
            return p_FileName + ".enc";
        }

        /// <summary>
        /// Writes the plain XML of an encrypted XMLS file as p_FileName + ".dec" and returns that
        /// name.
        /// </summary>
        public string Decrypt_file(string p_FileName)
        {
            File.WriteAllBytes(p_FileName + ".dec", Written(Plain(File.ReadAllBytes(p_FileName))));
            return p_FileName + ".dec";
        }

        /// <summary>
        /// The AES cipher of encrypted XMLS files, with the format's fixed key.
        /// </summary>
        private static Aes NewAes()
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("XMLS configuration"));
            return aes;
        }

        /// <summary>
        /// The plain XML of a file's bytes: decrypted when they start with EncryptedMagic.
        /// </summary>
        private static byte[] Plain(byte[] p_Bytes)
        {
            if (p_Bytes.Length < 24 || Encoding.ASCII.GetString(p_Bytes, 0, 8) != EncryptedMagic)
            {
                return p_Bytes;
            }
            byte[] iv = new byte[16];
            Array.Copy(p_Bytes, 8, iv, 0, 16);
            using (Aes aes = NewAes())
            {
                return aes.CreateDecryptor(aes.Key, iv).TransformFinalBlock(p_Bytes, 24, p_Bytes.Length - 24);
            }
        }

        private static XmlDocument Parse(byte[] p_Xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(p_Xml));
            return doc;
        }

        /// <summary>
        /// The XML as this class writes it: unchanged, or without DisplayName attributes when
        /// m_Save_DisplayName is false.
        /// </summary>
        private byte[] Written(byte[] p_Xml)
        {
            if (m_Save_DisplayName)
            {
                return p_Xml;
            }
            XmlDocument doc = Parse(p_Xml);
            foreach (XmlElement e in doc.GetElementsByTagName("Parameter"))
            {
                e.RemoveAttribute("DisplayName");
            }
            MemoryStream written = new MemoryStream();
            doc.Save(written);
            return written.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
