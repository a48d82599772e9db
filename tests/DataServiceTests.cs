using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using DalsaTro.AppClass;
using FenviBex.Common;
using FenviBex.Utils;
using ICSharpCode.SharpZipLib.Zip;
using SharedLibraries;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DalsaTro's log-in and upload against the data service stand-in.
    /// </summary>
    public class DataServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dataservice-" + Guid.NewGuid().ToString("N"));
        private readonly string iniFile = Functions.GetWinTempPath() + "DalsaTro.ini";
        private readonly DataService.Server server;
        private readonly string address;

        public DataServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "study"));
            string data = Path.Combine(folder, "data.txt");
            // The fields are kind, user name, password and then the owner; the server's Login
            // joins the fields from the fourth on with '|', which gives the OWNER "ACC1|Hospital"
            // checked below.
            File.WriteAllText(data, "user|jdoe|secret|ACC1|Hospital\n");
            // Binding to port 0 lets the system pick a free port, and the probe is stopped at once
            // so that the server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = "127.0.0.1:" + port;
            server = new DataService.Server(port, data, Path.Combine(folder, "storage"));
            server.Start();
            File.Delete(iniFile);
            // DalsaTro trusts the stand-in's self-signed certificate, and no other.
            byte[] certificate = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataService.cer"));
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                errors == SslPolicyErrors.None || cert.GetRawCertData().SequenceEqual(certificate);
        }

        public void Dispose()
        {
            server.Stop();
            // The callback is static for the whole process, so it is reset here rather than left
            // in place for other tests.
            ServicePointManager.ServerCertificateValidationCallback = null;
            Directory.Delete(folder, true);
            File.Delete(iniFile);
        }

        [Fact]
        public void Login_SetsTheUser_WrongPasswordFails()
        {
            // The server answers a wrong password with Success false, and Login returns false for
            // it.
            Assert.False(ProcessData.Login("jdoe", "wrong", address));

            Assert.True(ProcessData.Login("jdoe", "secret", address));
            Assert.Equal("jdoe", ShareTypes.settings.UserName);
            Assert.Equal("secret", ShareTypes.settings.PassWord);
            Assert.Equal("ACC1|Hospital", ShareTypes.settings.OWNER);
        }

        [Fact]
        public void SavedLogin_LogsIn_UnlessItsLastFieldIsZero()
        {
            string loginStr = null;
            // The saved string is user;password;address;flag, stored encrypted under Login in the
            // DATA_TRANSFER section; with flag 1, Login(ref) logs in and hands back the decrypted
            // string.
            SaveLogin("jdoe;secret;" + address + ";1");
            Assert.True(ProcessData.Login(ref loginStr));
            Assert.Equal("jdoe;secret;" + address + ";1", loginStr);

            // The same string with 0 as its last field makes Login(ref) return false.
            SaveLogin("jdoe;secret;" + address + ";0");
            Assert.False(ProcessData.Login(ref loginStr));
        }

        [Fact]
        public void Upload_SentInChunksAndMerged_ArrivesWhole()
        {
            // Seeded random bytes barely compress, so the archive stays close to 100000 bytes.
            byte[] image = new byte[100000];
            new Random(7).NextBytes(image);
            File.WriteAllBytes(Path.Combine(folder, "study", "IMAGE_00.pwpk"), image);
            string zip = Path.Combine(folder, "DalsaTro_00_IMAGE.ZIP");
            ProcessData.DoCompress(zip, Path.Combine(folder, "study"));
            // stopSending is a static field, so it is set here rather than left at whatever value
            // earlier code gave it.
            ProcessData.stopSending = false;
            Assert.True(ProcessData.Login("jdoe", "secret", address));

            string foldername = string.Empty;
            // SendFiles hands back the upload folder name, here the timestamp it was given, and
            // the server keeps the chunks in storage under that name.
            Assert.True(ProcessData.SendFiles(zip, "20261213120000123", 0, ref foldername, null));
            Assert.Equal("20261213120000123", foldername);
            Assert.True(ProcessData.MergeFiles(foldername));

            // The server's merge names its result after the first chunk with the chunk number and
            // .tmp removed, which gives DalsaTro_00_IMAGE.ZIP.
            string arrived = Path.Combine(folder, "storage", foldername, "DalsaTro_00_IMAGE.ZIP");
            // Equal bytes show that the chunks were joined whole and in order; unzipping then
            // checks the image inside.
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(arrived));
            using (ZipFile archive = new ZipFile(arrived))
            using (MemoryStream entry = new MemoryStream())
            {
                archive.GetInputStream(archive.GetEntry("IMAGE_00.pwpk")).CopyTo(entry);
                Assert.Equal(image, entry.ToArray());
            }
            // After a finished upload, both keys read as empty, so no upload state stays in the
            // settings file.
            Assert.Equal("", ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "folderName", iniFile));
            Assert.Equal("", ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "SendChunk", iniFile));
        }

        private void SaveLogin(string login)
        {
            ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Login", CryptorEngine.Encrypt(login, true), iniFile);
        }
    }
}
