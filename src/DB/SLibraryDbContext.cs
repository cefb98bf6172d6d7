using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SWarehouse.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.SLibrary.DB
{
    /// <summary>
    /// The one database of the program: every table a job reads. Table names are the set names and
    /// column names the property names (schema.sql creates them); properties holding plain objects
    /// or lists of them (metadata fields, counts, ...) are stored as JSON text.
    /// </summary>
    public class SLibraryDbContext : DbContext
    {
        public SLibraryDbContext(DbContextOptions<SLibraryDbContext> options) : base(options)
        {
        }

        public DbSet<EtlLibraryStatistic> EtlLibraryStatistics { get; set; }
        public DbSet<OrderGroupEntity> OrderGroups { get; set; }
        public DbSet<OrderFormEntity> OrderForms { get; set; }
        public DbSet<BaseOrderLineItemEntity> OrderLineItems { get; set; }
        public DbSet<OrderAddressEntity> OrderAddresses { get; set; }
        public DbSet<BaseOrderFormPaymentEntity> OrderPayments { get; set; }
        public DbSet<NodeEntity> Nodes { get; set; }
        public DbSet<BaseCategoryEntity> BaseCategories { get; set; }
        public DbSet<ResPartnerEntity> ResPartners { get; set; }
        public DbSet<IdmUser> IdmUsers { get; set; }
        public DbSet<SysParam> SysParams { get; set; }
        public DbSet<SequenceEntity> Sequences { get; set; }
        public DbSet<StockInventory> StockInventories { get; set; }
        public DbSet<StockInventoryLine> StockInventoryLines { get; set; }
        public DbSet<StockMoveEntity> StockMoves { get; set; }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder.Properties<decimal>().HavePrecision(18, 2);

            // Every property whose type is a class that is no table of its own, nor a list of
            // such tables, goes into one JSON text column.
            var entityTypes = GetType().GetProperties()
                .Where(x => x.PropertyType.IsGenericType && x.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(x => x.PropertyType.GetGenericArguments()[0])
                .ToList();
            var jsonTypes = entityTypes
                .SelectMany(x => x.GetProperties())
                .Select(x => x.PropertyType)
                .Where(x => x.IsClass && x != typeof(string) && x != typeof(byte[]) && !entityTypes.Contains(x))
                .Where(x => !(x.IsGenericType && x.GetGenericTypeDefinition() == typeof(List<>) && entityTypes.Contains(x.GetGenericArguments()[0])))
                .Distinct();
            foreach (var type in jsonTypes)
            {
                configurationBuilder.Properties(type).HaveConversion(
                    typeof(JsonValueConverter<>).MakeGenericType(type),
                    typeof(JsonValueComparer<>).MakeGenericType(type));
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OrderGroupEntity>().HasMany(x => x.OrderForms).WithOne().HasForeignKey(x => x.OrderGroupId);
            modelBuilder.Entity<OrderGroupEntity>().HasMany(x => x.Addresses).WithOne().HasForeignKey(x => x.OrderGroupId);
            modelBuilder.Entity<OrderFormEntity>().HasMany(x => x.LineItems).WithOne().HasForeignKey(x => x.OrderFormId);
        }
    }
}
