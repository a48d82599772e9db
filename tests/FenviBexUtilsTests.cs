/*
 * Tests the INI and registry helpers and the account lookup. xUnit makes a new instance for each
 * test, so each gets its own temp folder, created in the constructor and removed recursively in
 * Dispose. UseAccounts writes an accounts INI into that folder and points a process-wide
 * environment variable at it. The account tests set that variable before constructing an account
 * and rely on it for their data.
 */
using System;
using System.IO;
using FenviBex.Utils;
using JalmetixQRC.Structs;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class FenviBexUtilsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenvibex-" + Guid.NewGuid().ToString("N"));

        public FenviBexUtilsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IniFile_SavesReadsListsAndDeletes()
        {
            string ini = Path.Combine(folder, "settings.ini");
            ReadWriteINIfile.SaveSectionValue("Settings", "Name", "Alpha", ini);
            ReadWriteINIfile.SaveSectionValue("Settings", "Count", "3", ini);
            ReadWriteINIfile.SaveSectionValue("Other", "X", "1", ini);
            // Different casing for both section and key: the later asserts show this overwrites
            // "Alpha", and that the key now lists as NAME while the section keeps its first
            // spelling.
            ReadWriteINIfile.SaveSectionValue("settings", "NAME", "Beta", ini);

            Assert.Equal("Beta", ReadWriteINIfile.ReadString("SETTINGS", "name", ini));
            // Entries come back as key=value in first-write order, so NAME stays ahead of Count.
            Assert.Equal(new[] { "NAME=Beta", "Count=3" }, ReadWriteINIfile.ReadSection("Settings", ini));
            Assert.Equal(new[] { "Settings", "Other" }, ReadWriteINIfile.GetSections(ini));
            Assert.True(ReadWriteINIfile.SectionExist("Other", ini));

            // A nonzero return means the delete succeeded.
            Assert.NotEqual(0, ReadWriteINIfile.DeleteSectionValue("Settings", "Name", ini));
            Assert.Equal("", ReadWriteINIfile.ReadString("Settings", "Name", ini));
            Assert.Equal(new[] { "Count=3" }, ReadWriteINIfile.ReadSection("Settings", ini));
        }

        [Fact]
        public void IniFile_MissingSectionOrKeyGivesEmpty()
        {
            string ini = Path.Combine(folder, "settings.ini");
            ReadWriteINIfile.SaveSectionValue("Settings", "Name", "Alpha", ini);

            // A missing section or missing file yields a one-element array holding an empty
            // string, not an empty array.
            Assert.Equal(new[] { "" }, ReadWriteINIfile.ReadSection("Missing", ini));
            Assert.False(ReadWriteINIfile.SectionExist("Missing", ini));
            Assert.Equal("", ReadWriteINIfile.ReadString("Settings", "Missing", ini));
            Assert.Equal("", ReadWriteINIfile.ReadString("Settings", "Name", Path.Combine(folder, "none.ini")));
            Assert.Equal(new[] { "" }, ReadWriteINIfile.GetSections(Path.Combine(folder, "none.ini")));
        }

        [Fact]
        public void Registry_WritesReadsAndDeletes()
        {
            // A random subkey under a shared parent keeps runs apart; finally removes the whole
            // parent, and false stops it throwing if the parent is absent.
            string subKey = @"Software\FenviBexTests\" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.True(ReadWriteRegKey.Write(subKey, "Colour", "blue", Registry.CurrentUser, RegistryValueKind.String));
                // Value names match case-insensitively.
                Assert.Equal("blue", ReadWriteRegKey.Read(subKey, "colour", Registry.CurrentUser));
                Assert.True(ReadWriteRegKey.DeleteKey(subKey, "COLOUR", Registry.CurrentUser));
                Assert.Null(ReadWriteRegKey.Read(subKey, "Colour", Registry.CurrentUser));
                // The value is already gone, so a second delete returns false.
                Assert.False(ReadWriteRegKey.DeleteKey(subKey, "COLOUR", Registry.CurrentUser));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\FenviBexTests", false);
            }
        }

        [Fact]
        public void Registry_MissingSubKeyReadsNull()
        {
            // A missing subkey gives null rather than an exception.
            Assert.Null(ReadWriteRegKey.Read(@"Software\FenviBexTests\Missing", "Colour", Registry.CurrentUser));
        }

        [Fact]
        public void Account_FoundGivesDetailsLabelAndOwner()
        {
            // Section "jdoe" is found by "JDOE" below; the test expects AccountType 2 to give the
            // label "Referring Physician".
            UseAccounts("[jdoe]\nAccountType=2\nFullName=John Doe\nNPI=123456\nLinkedOwners=HOSP1,HOSP2\n");

            JalmetixQRC_Account account = new JalmetixQRC_Account(new Handle(IntPtr.Zero), "JDOE");

            // A positive errorcode means the account was found; a value of zero or less means it
            // was not.
            Assert.True(account.errorcode > 0);
            Assert.Equal("Referring Physician", account.szAccountType);
            Assert.Equal("HOSP1,HOSP2", account.owner);
            Assert.Equal("John Doe", account.szFullname);
            Assert.Equal("123456", account.NPI);
        }

        [Fact]
        public void Account_NotFoundStaysEmpty()
        {
            UseAccounts("[jdoe]\nAccountType=2\nLinkedOwners=HOSP1\n");

            JalmetixQRC_Account account = new JalmetixQRC_Account(new Handle(IntPtr.Zero), "nobody");

            Assert.True(account.errorcode <= 0);
            Assert.Equal("", account.owner);
            Assert.Equal("", account.szAccountType);
            // When the account is not found, the string fields stay empty and the type stays 0.
            Assert.Equal(0, account.accountType);
        }

        private void UseAccounts(string text)
        {
            string accounts = Path.Combine(folder, "accounts.ini");
            File.WriteAllText(accounts, text);
            Environment.SetEnvironmentVariable("JALMETIX_QRC_ACCOUNTS", accounts);
        }
    }
}
