/*
 * Tests DatamodelParser on a small text model. The first test checks the tables, columns and
 * access scopes it parses, plus the Sample_Project link table the parser adds. The second test
 * breaks the same Model text by string replacement and checks that parsing throws with messages
 * that name the faults.
 */
using System;
using System.Linq;
using Oblatec.Core.DataAccess.Model;
using Xunit;

namespace Oblatec.Tests
{
    public class DatamodelParserTests
    {
        /// <summary>
        /// GROUP sets the prefix of the tables below it (Sample becomes LAB_Sample), and "ID: S 6"
        /// gives prefix S with at least 6 digits. Project:Multi adds a link table, while
        /// Project:single adds a ProjectID column.
        /// </summary>
        const string Model = @"
GROUP: MD
TABLE: User PrimaryEntity
    ID: U
    Description: [A user]
TABLE: Department PrimaryEntity
    ID: D
    Description: [A department]
GROUP: LAB
TABLE: Project PrimaryEntity EntityIndex
    ID: PR
    Description: [A project]
TABLE: Sample PrimaryEntity Project:Multi
    ID: S 6
    Description: [A sample]
    Read: Department, Project
    Write: Admin, Department, Project
    Volume FLOAT
    Barcode NVARCHAR(50) NOTNULL# the label's code
    ParentID FK:Sample # its source
TABLE: Plate PrimaryEntity Project:single
    ID: P
    Description: [A plate]
";

        [Fact]
        public void ParsesSharedColumnsAndProjectMultiTable()
        {
            var model = DatamodelParser.Parse(Model);

            var sample = model.FindTable("Sample");
            Assert.Equal("LAB_Sample", sample.FullName);
            Assert.Equal("S", sample.IDPrefix);
            Assert.Equal(6, sample.IDMinDigits);
            Assert.Equal("Department,Project", sample.ReadAccessScope);
            Assert.Equal("Admin,Department,Project", sample.WriteAccessScope);
            // Besides its three own columns Sample gets 20 shared ones, so this count changes
            // whenever the shared column set does.
            Assert.Equal(20, sample.Columns.Count(c => c.IsShared));
            Assert.Equal("double", sample.FindColumn("Volume").ClrType);
            Assert.False(sample.FindColumn("Barcode").AllowNull);
            Assert.Equal("50", sample.FindColumn("Barcode").Size);
            // The FK column becomes VARCHAR and keeps the short name of its target table, not
            // LAB_Sample.
            Assert.Equal("VARCHAR", sample.FindColumn("ParentID").Type);
            Assert.Equal("Sample", sample.FindColumn("ParentID").ForeignKeyTo);

            var link = model.FindTable("Sample_Project");
            Assert.Equal("Associated", link.TableCategory);
            Assert.True(link.FindColumn("EntityID").IsMasterID);
            Assert.Equal("Project", link.FindColumn("ProjectID").ForeignKeyTo);
            // With Project:single the ProjectID foreign key sits on Plate itself.
            Assert.Equal("Project", model.FindTable("Plate").FindColumn("ProjectID").ForeignKeyTo);
        }

        [Fact]
        public void RejectsModelErrors()
        {
            // "NOT NULL" written with a space is rejected, and the message names the NOTNULL
            // keyword the parser expects.
            var notNull = Assert.Throws<Exception>(() => DatamodelParser.Parse(Model.Replace("NOTNULL", "NOT NULL")));
            Assert.Contains("NOTNULL", notNull.Message);

            // Two faults in one model are both reported in the message of the one exception
            // thrown.
            var missing = Assert.Throws<Exception>(() => DatamodelParser.Parse(Model.Replace("FK:Sample", "FK:Nothing").Replace("ID: PR", "")));
            Assert.Contains("foreign key to non-existing table Nothing", missing.Message);
            Assert.Contains("Missing ID spec for table Project", missing.Message);

            // Changing Sample's ID spec to "ID: TS" must also throw; only the exception type is
            // checked.
            Assert.Throws<Exception>(() => DatamodelParser.Parse(Model.Replace("ID: S 6", "ID: TS")));
        }
    }
}
