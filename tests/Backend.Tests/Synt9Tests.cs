using System;
using System.IO;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.StorageState;
using Xunit;

namespace Backend.Tests
{
    // Issue 46 (part synt9): 024's key storage entities: the changed keys the access-control server hands on carry
    // each key's state (LKeyInfo's base) and the key's own fields through their data contracts.
    public class Synt9Tests
    {
        [Fact]
        public void ChangedKeysCarryEachKeysStateAndFieldsThroughTheirContract()
        {
            var employee = Guid.NewGuid();
            var sent = new LChangedKeys
            {
                AllRowsNumber = 1,
                Keys = new[] { new LKeyInfo { State = StorageStateEnum.Change, EmployeeID = employee, KeyNumber = 123456789L, PINCode = 42 } }
            };
            var serializer = new DataContractSerializer(typeof(LChangedKeys));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;
            var got = (LChangedKeys)serializer.ReadObject(stream);

            var key = Assert.Single(got.Keys);
            Assert.Equal(StorageStateEnum.Change, key.State);
            Assert.Equal(employee, key.EmployeeID);
            Assert.Equal(123456789L, key.KeyNumber);
            Assert.Equal(42L, key.PINCode);
            Assert.Null(key.DriverSettings);
        }
    }
}
