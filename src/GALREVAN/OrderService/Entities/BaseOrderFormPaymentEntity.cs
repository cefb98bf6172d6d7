using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A payment (deposit, fine, ...) made on an order form, table OrderPayments.
    /// </summary>
    public class BaseOrderFormPaymentEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid? OrderFormId { get; set; }
        public string InvoiceNumber { get; set; }
        public string CustomerName { get; set; }
        public decimal Amount { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}
