/*
 * Finds every DbSet property of OblatecDBContext by reflection and reads each one in full from a
 * new test database as admin. ToList makes each query actually run, so any entity whose mapping
 * does not match its table makes the test throw.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Oblatec.Core.DataAccess;
using Oblatec.Core.Infrastructure;
using Xunit;

namespace Oblatec.Tests
{
    public class EFContextTests
    {
        [Fact]
        public void EveryMappedTableIsReadableOnANewDatabase()
        {
            using (var db = TestDatabase.Create())
            using (var context = new OblatecDBContext(null, db.Settings(), new UserAccessor(db.Admin)))
            {
                // Reading a set fails when its mapping does not fit the table.
                foreach (var set in typeof(OblatecDBContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                    ((IEnumerable<object>)set.GetValue(context)).ToList();
            }
        }
    }
}
