// 工作 5、6、7：平台许可、课程许可与试用期限；许可无法在此生成，测试都在未授权（General）之下
using System;
using System.IO;
using GeneralLicense;
using GeneralLicense.Utility;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Core
{
    /// <summary>
    /// Licence tests that run without a valid licence, checking that failed activation, import and
    /// trial limits leave the program unlicensed.
    /// </summary>
    public class LicenceTests : CoreTest
    {
        [Fact]
        public void APlatformLicenceThatCannotBeVerifiedIsRefusedAndTheRoleStaysGeneral()
        {
            // A stored licence string is placed before the restart so the manager reads it at
            // start-up. It still does not verify.
            PlayerPrefs.SetString("PlatformLicense", "stored.licence");
            Restart();
            PlatformLicenseManager manager = PlatformLicenseManager.Instance;
            Assert.False(manager.verified);

            int updates = 0;
            manager.onUpdateVerified += () => updates++;
            string file = Path.Combine(persistentDir, "platform.lic");
            // The file has the two-part base64 "payload.signature" form but holds arbitrary bytes,
            // so activation fails.
            File.WriteAllText(file, Convert.ToBase64String(new byte[] { 1, 2 }) + "." + Convert.ToBase64String(new byte[] { 3 }));
            manager.ActiveWithFile(file);
            manager.ActiveWithCode("not a licence");
            // Each activation attempt fires onUpdateVerified once, even when it fails, so two
            // attempts give 2.
            Assert.Equal(2, updates);
            Assert.False(manager.verified);
            Assert.Null(LicenseUtility.PlatformLicense);
            // Six seconds pass and the user type stays General.
            Engine.StepSeconds(6);
            Assert.Equal(UserType.General, SystemSetting.curUserType);

            // Unactive clears the stored string to "" and fires a third update.
            manager.Unactive();
            Assert.Equal("", PlayerPrefs.GetString("PlatformLicense"));
            Assert.Equal(3, updates);
        }

        [Fact]
        public void AnInvalidCourseLicenceIsNotImported()
        {
            // The file holds plain text rather than a licence. The import must throw, copy nothing
            // into CourseLics and add nothing to the list.
            string file = Path.Combine(persistentDir, "course.lic");
            File.WriteAllText(file, "forged");
            Assert.ThrowsAny<Exception>(() => CourseLicenseManager.Instance.ImportLicense(file));
            Assert.Empty(Directory.GetFiles(Path.Combine(persistentDir, "CourseLics")));
            Assert.Empty(LicenseUtility.CourseLicenseList);
            Assert.False(CourseLicenseManager.Instance.CheckCourseLicExist("course"));
        }

        [Fact]
        public void SeatRecordsAreKeptEncryptedInPersistentDataPath()
        {
            // The record starts with two seats and two empty machine-code slots.
            CourseLicVerifiedInfoRecord record = new CourseLicVerifiedInfoRecord { licID = "L1", validLicCount = 2, netPCMachineCodes = new string[2] };
            CourseLicenseManager.Instance.WriteCourseLicNetVerify(record);
            string licni = Path.Combine(persistentDir, "CourseLicsNetVerifyInfo", "L1.licni");
            // The licID does not appear in the written file's text, so the file is not plain text.
            Assert.DoesNotContain("L1", File.ReadAllText(licni));

            Restart();
            // Restarts around this call show the record is read from and written back to disk.
            // Recording PC-A takes one seat: validLicCount goes from 2 to 1, and PC-A fills slot
            // 0.
            CourseLicenseManager.Instance.RecordNetActCourseInfo("L1", "PC-A", true);
            Restart();
            CourseLicVerifiedInfoRecord read = CourseLicenseManager.Instance.GetCourseLicVerifiedInfoRecord(new CourseLicenseModel { LicID = "L1" });
            Assert.Equal(1, read.validLicCount);
            Assert.Equal("PC-A", read.netPCMachineCodes[0]);
        }

        [Fact]
        public void ATrialLimitInTheSceneQuitsTheProgram()
        {
            // A LimitTime object in the scene requests quit within one step when no licence is
            // present.
            new GameObject("LimitTime").AddComponent<LimitTime>();
            Engine.Step();
            Assert.True(Engine.quitRequested);
        }
    }
}
