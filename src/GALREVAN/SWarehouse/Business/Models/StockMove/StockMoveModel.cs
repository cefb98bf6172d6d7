using System;

namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    /// <summary>
    /// A stock move as the services hand it out.
    /// </summary>
    public class StockMoveModel
    {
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
