/*
 * Base Entity Framework context that picks SQLite or SQL Server from settings, hands out formatted
 * IDs from a Sequence table, finds DbSet properties by entity name through reflection, and stamps
 * audit data on save. The constructor captures the bus, the settings and the current user, and
 * turns on console SQL logging outside production. CreateID only raises NextValue in tracked
 * memory, so the new value is stored only when SaveChanges runs later. AddRow and AddRows route
 * each object to the DbSet named after its runtime type by way of GetDbSet. SaveChanges applies
 * created or modified audits to every tracked entry before calling the base save.
 */
using Rebus.Bus;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Oblatec.Core.DataAccess
{
    public class BaseDBContext : DbContext
    {
        protected readonly IBus _bus;
        protected readonly OblatecSettings _settings;
        protected readonly CurrentUser _currentUser;

        public BaseDBContext(IBus bus, OblatecSettings settings, ICurrentUserAccessor currentUserAccessor)
        {
            _bus = bus;
            _settings = settings;
            // The user is read once here, so every audit stamped by this context instance uses
            // this same user.
            _currentUser = currentUserAccessor.CurrentUser;

            // Enable logging of SQL to console in non-production settings
            var hostingEnvironment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            // Logging is on only when ASPNETCORE_ENVIRONMENT is set and is not "Production" in any
            // casing; an unset variable leaves logging off.
            if (!string.IsNullOrEmpty(hostingEnvironment) &&
                !hostingEnvironment.ToUpperInvariant().Equals("PRODUCTION"))
            {
                this.LogToConsole();
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The DBMS value must match "SQLITE" or "SQLSERVER" exactly, in upper case; any other
            // value configures no provider here.
            switch (_settings.Database.DBMS) {
                case "SQLITE":
                    optionsBuilder.UseSqlite(_settings.ConnectionString);
                    break;
                case "SQLSERVER":
                    optionsBuilder.UseSqlServer(_settings.ConnectionString);
                    break;
            }
        }

        public DbSet<Sequence> Sequences { get; set; }

        public string CreateID(string sequenceID)
        {
            // Single throws when no Sequence row has this ID, and also when more than one does.
            Sequence sequence = Sequences.Single(s => s.ID == sequenceID);

            var value = sequence.NextValue.ToString();
            // Left-pads with zeros up to MinDigits, e.g. NextValue 42, MinDigits 5 and Prefix "B"
            // give "B00042"; longer numbers are never cut.
            while (value.Length < sequence.MinDigits)
                value = "0" + value;

            value = sequence.Prefix + value;

            // The increment is stored only when SaveChanges is called on this context.
            sequence.NextValue++;

            return value;
        }

        public string CreateID<T>() where T : IBasicEntity
        {
            // The sequence ID comes from the type name, e.g. an entity type Batch uses the
            // sequence "BatchID".
            return this.CreateID(typeof(T).Name + "ID");
        }

        public IQueryable<object> GetDbSet(string entityName)
        {
            // The default plural just appends "s"; the switch below replaces the irregular names,
            // e.g. "Batch" becomes "Batches" instead of "Batchs".
            string name = entityName + "s";

            // This is a bit ugly, but might be the most pragmatic way to handle entities names that don't 
            // 'plural' with simple 'add 's' convention. 
            switch (entityName)
            {
                case "RequestInbox":
                    name = "RequestInboxes";
                    break;
                case "ResultDataSeries":
                    name = "ResultDataSeries";
                    break;
                case "ResultAbSeqAnalysis":
                    name = "ResultAbSeqAnalyses";
                    break;
                case "ResultMSQuantity":
                    name = "ResultMSQuantities";
                    break;
                case "Batch":
                    name = "Batches";
                    break;
                case "ValEntry":
                    name = "ValEntries";
                    break;
            }

            // Looks up a public property on the concrete context type, so a derived context must
            // declare its DbSet under exactly this plural name.
            PropertyInfo info = this.GetType().GetProperty(name);
            if (info == null)
            {
                throw new Exception("Missing DbSet: " + name);
            }

            // The cast works because IQueryable<T> is covariant, so any DbSet of a reference type
            // can be viewed as IQueryable<object>.
            return (IQueryable<object>)info.GetValue(this);
        }

        public void AddRow(dynamic row)
        {
            string entityName = row.GetType().Name;
            // Dynamic dispatch calls Add on the real typed DbSet at runtime, which a plain
            // IQueryable<object> cannot do.
            dynamic dbSet = GetDbSet(entityName);
            dbSet.Add(row);
        }

        public void AddRows(IEnumerable<object> rows)
        {
            foreach (var row in rows)
            {
                AddRow(row);
            }
        }

        public override int SaveChanges()
        {
            foreach (var entry in ChangeTracker.Entries())
            {
                // Every tracked entity must implement IDataRow; otherwise this cast throws
                // InvalidCastException and nothing is saved.
                var entity = (IDataRow)entry.Entity;

                if (entry.State == EntityState.Added)
                {
                    entity.CreatedAudit(this._currentUser);
                }

                else if (entry.State == EntityState.Modified)
                {
                    entity.ModifiedAudit(this._currentUser);

                    // Entity version numbers are required to implement optomistic 
                    // locking when platform supports it for all DBMS types. 
                    AuditedRow auditedRowEntity = entity as AuditedRow;
                    if (auditedRowEntity != null)
                    {
                        // Version goes up once per save, and only for modified rows that are
                        // AuditedRow instances.
                        auditedRowEntity.Version++;
                    }
                }
            }

            return base.SaveChanges();
        }
    }
}
