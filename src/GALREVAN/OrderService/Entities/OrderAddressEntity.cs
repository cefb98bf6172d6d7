/*
 * Holds one stored address of an order; OrderGroupEntity keeps these in its Addresses list and
 * exposes them as IOrderAddress.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// An address of an order, table OrderAddresses.
    /// </summary>
    public class OrderAddressEntity : IOrderAddress
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Id of the OrderGroupEntity this address belongs to.
        /// </summary>
        public Guid OrderGroupId { get; set; }
        public string Line1 { get; set; }
        public string DaytimePhoneNumber { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}
