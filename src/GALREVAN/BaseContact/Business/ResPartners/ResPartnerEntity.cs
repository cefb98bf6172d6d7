/*
 * Holds one partner row: identity and application, kind and code, contact details, an optional
 * date, the creating user, a check-in status and a list of metadata fields. ResPartnerService
 * fills in ApplicationId and CreatedOnDate on save, and Id when it is empty.
 */
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    /// <summary>
    /// A partner (reader card, supplier, ...), table ResPartners; Type names its kind and Date is a
    /// card's expiry.
    /// </summary>
    public class ResPartnerEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string ImageUrl { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public Guid? UserId { get; set; }
        /// <summary>
        /// Defaults to Invalid, the enum's first member, when not set.
        /// </summary>
        public CheckInStatusEnum CheckInStatus { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}
