using System;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// A move of goods into or out of a location, table StockMoves.
    /// </summary>
    public class StockMoveEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string ReferenceType { get; set; }
        public string Reference { get; set; }
        public DateTime? Date { get; set; }
        public string LocationDestName { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public decimal? ProductQty { get; set; }
        public string Unit { get; set; }
    }
}
