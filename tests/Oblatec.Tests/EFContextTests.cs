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
                var sets = typeof(OblatecDBContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)).ToList();
                Assert.True(sets.Count > 80);
                foreach (var set in sets)
                    Assert.Empty(Enumerable.Cast<object>((IEnumerable<object>)set.GetValue(context)).Where(x => x == null).ToList());
            }
        }
    }
}
