using System;
using System.Collections.Generic;
using System.IO;
using AutoVPRSPlugin.Database;
using Gardalor;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using Xunit;

namespace Backend.Tests
{
    // The plate plug-in's car database (FdbQuery) on the Firebird 3 server of .ci/run on 127.0.0.1:3050
    // (SYSDBA, "masterkey" or FIREBIRD_PASSWORD): groups and cars are added, a car is found by a part of its plate
    // and by its group, and is removed.
    public class PlateDatabaseTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "plates-db-" + Guid.NewGuid().ToString("N"));

        private sealed class Log : IMcLogger
        {
            public readonly List<string> Lines = new List<string>();
            public string Name => "test";
            public void LogInfo(string info) { }
            public void LogError(string info) { Lines.Add(info); }
            public void LogException(Exception e, string info) { Lines.Add(info + " " + e); }
            public void LogDebug(string info) { }
            public void LogDebugException(Exception ex, string info) { }
            public void LogInfoException(Exception ex, string info) { Lines.Add(info + " " + ex); }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void CarsAreStoredFoundByPlateAndGroupAndRemoved()
        {
            Directory.CreateDirectory(_dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the server process writes there
            var log = new Log();
            PlateRecognitionCommon.Logger = log;
            FdbQuery.Config = new FirebirdConfig
            {
                IsEmbedded = false, IsLocalDatabaseStorage = false, DatabaseStoragePath = _dir, DataBaseName = "PRDatabase.fdb",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
            };
            using (var db = new FdbQuery())
            {
                Assert.True(db.CreateDatabase(), string.Join("\n", log.Lines));
                Assert.True(db.Connect(), string.Join("\n", log.Lines));
                Assert.True(db.CreateGroupsTable() && db.CreateCarTable() && db.CreateMapTable(), string.Join("\n", log.Lines));
                Assert.True(db.CarTableExists());

                var staff = new DBGroup { Id = Guid.NewGuid(), Name = "Staff", IsBarrierAccess = true };
                staff.SetColor(unchecked((int)0xFF00FF00));
                Assert.True(db.AddGroups(new List<DBGroup> { staff, new DBGroup { Id = Guid.NewGuid(), Name = "Guests" } }));
                var car = new DbCar { Id = Guid.NewGuid(), SourcePlateString = "A123BC77", OwnerLastName = "Ivanov", GroupsIds = { staff.Id } };
                var other = new DbCar { Id = Guid.NewGuid(), SourcePlateString = "X999XX99" };
                Assert.True(db.AddCars(new List<DbCar> { car, other }), string.Join("\n", log.Lines));

                List<DBGroup> groups;
                Assert.True(db.GetGroups(out groups));
                var read = groups.Find(g => g.Id == staff.Id);
                Assert.True(read.IsBarrierAccess && !read.IsAlarm);
                Assert.Equal(unchecked((int)0xFF00FF00), read.GetNativeColor());

                List<DbCar> cars;
                bool more;
                Assert.True(db.GetCars(new DbFilter { PlateString = "123BC" }, 0, 0, out cars, out more));
                Assert.Equal(new[] { car.Id }, cars.ConvertAll(c => c.Id));
                Assert.Equal("Ivanov", cars[0].OwnerLastName);
                Assert.Equal(new[] { staff.Id }, cars[0].GroupsIds);
                Assert.True(db.GetCars(new DbFilter { Groups = { staff.Id } }, 0, 0, out cars, out more));
                Assert.Equal(new[] { car.Id }, cars.ConvertAll(c => c.Id));
                Assert.True(db.GetCars(null, 0, 1, out cars, out more));
                Assert.True(cars.Count == 1 && more);

                Assert.True(db.RemoveCars(new List<Guid> { car.Id }));
                Assert.True(db.GetCars(null, 0, 0, out cars, out more));
                Assert.Equal(new[] { other.Id }, cars.ConvertAll(c => c.Id));
            }
        }
    }
}
