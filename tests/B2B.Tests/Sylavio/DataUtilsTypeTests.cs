/*
 * Checks where DataUtilsType keeps its connection string and account id under each storage type,
 * and how the application connection string is read from a data file. Each case starts a fresh
 * request. Values written under static or application storage survive into the next request, while
 * session values do not. Under datanot nothing is kept, so reads give an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Sylavio.OTO.DataStorage;
using Xunit;
using StorageType = Sylavio.OTO.DataStorage.DataUtilsType.StorageType;

namespace B2B.Tests.Sylavio
{
    public class DataUtilsTypeTests
    {
        [Theory]
        [InlineData(StorageType.datastatic, true)]
        [InlineData(StorageType.dataApplication, true)]
        [InlineData(StorageType.dataSession, false)]
        [InlineData(StorageType.datanot, false)]
        public void Values_KeptInTheSelectedStore(StorageType type, bool seenByNextVisitor)
        {
            TestEnv.NewContext();
            string value = Guid.NewGuid().ToString("N");
            // Both properties use the same store for the case.
            DataUtilsType.StorageDBConString = DataUtilsType.StorageAcntID = type;
            DataUtilsType.DBConString = "Server=" + value;
            DataUtilsType.AcntID = value;
            bool stored = type != StorageType.datanot;
            Assert.Equal(stored ? "Server=" + value : "", DataUtilsType.DBConString);
            Assert.Equal(stored ? value : "", DataUtilsType.AcntID);
            // A new request with an empty session stands for the next visitor.
            TestEnv.NewContext();
            Assert.Equal(seenByNextVisitor ? value : "", DataUtilsType.AcntID);
            // Each store is separate: switching the account id to any other type must not read
            // this value.
            foreach (StorageType other in Enum.GetValues(typeof(StorageType)).Cast<StorageType>().Where(t => t != type))
            {
                DataUtilsType.StorageAcntID = other;
                Assert.NotEqual(value, DataUtilsType.AcntID);
            }
        }

        [Theory]
        [InlineData(true, "Data Source=db;Initial Catalog=erp")]
        [InlineData(false, null)]
        public void ApplicationDBConString_LoadedFromDataFile(bool withFile, string expected)
        {
            TestEnv.NewContext();
            DataUtilsType.StorageDBConString = StorageType.dataApplication;
            // Null clears the held value, so the getter has to read the file.
            DataUtilsType.DBConString = null;
            // the reader's format: bytes up to the first CR with the top bit flipped, Provider part dropped
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Script\\data.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] data = Encoding.Default.GetBytes("Provider=SQLOLEDB.1;" + expected).Select(b => (byte)(b ^ 0x80))
                .Concat(Encoding.ASCII.GetBytes("\r\nrest")).ToArray();
            // Without the file the getter gives null, which is the expected value of the false
            // case.
            if (withFile) File.WriteAllBytes(file, data);
            // The finally block removes the file and clears the value, so later tests start with
            // nothing stored.
            try { Assert.Equal(expected, DataUtilsType.DBConString); }
            finally { File.Delete(file); DataUtilsType.DBConString = null; }
        }
    }
}
