/*
 * Checks that RegistryTools reads null once the key is deleted and reads a written time back;
 * tests run one at a time because all of them share that key.
 */
using System;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AntivirusProject.Tests
{
    public class RegistryToolsTests
    {
        [Fact]
        public void FreshInstallReadsNullAndLastUpdateReadsBack()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\garlaRex Free Antivirus", false);
            RegistryTools regtools = new RegistryTools();
            Assert.Null(regtools.Read("AfterDay"));

            DateTime now = DateTime.Now;
            regtools.Write("LastUpdate", now);
            // Compared only to the second, since the sortable format drops fractions.
            Assert.Equal(now.ToString("s"), Convert.ToDateTime(regtools.Read("LastUpdate")).ToString("s"));
        }
    }
}
