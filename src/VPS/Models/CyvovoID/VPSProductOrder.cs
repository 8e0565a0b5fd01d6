/*
 * Product order form data. The customer name, the invoice and company addresses, and the product
 * id are required, while the other fields only carry display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace AldaBex.VPS.Models.CyvovoID
{
    using Cyvovo.Web.Resources;

    /// <summary>
    /// Product order form. Labels and error texts come from the CyvovoID resource class, so
    /// renaming a resource key breaks the lookup at runtime.
    /// </summary>
    public class VPSProductOrder
    {
        [Display(Name = "VPSProductOrderComment", ResourceType = typeof(CyvovoID))]
        public string Comment { get; set; }

        /// <summary>
        /// No validation attributes, so it may be empty.
        /// </summary>
        public string CustomerID { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSProductOrderCustomerNameError")]
        [Display(Name = "VPSProductOrderCustomerName", ResourceType = typeof(CyvovoID))]
        public string CustomerName { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSProductOrderInvoiceAddressError")]
        [Display(Name = "VPSProductOrderInvoiceAddress", ResourceType = typeof(CyvovoID))]
        public string InvoiceAddress { get; set; }

        [Required(ErrorMessageResourceType = typeof(CyvovoID), ErrorMessageResourceName = "VPSProductOrderCompanyAddressError")]
        [Display(Name = "VPSProductOrderCompanyAddress", ResourceType = typeof(CyvovoID))]
        public string CompanyAddress { get; set; }

        [Display(Name = "VPSProductOrderInvoiceMark", ResourceType = typeof(CyvovoID))]
        public string InvoiceMark { get; set; }
        
        /// <summary>
        /// No range attribute, so 0 or a negative count passes validation here.
        /// </summary>
        [Display(Name = "VPSProductOrderNumberOfUsers", ResourceType = typeof(CyvovoID))]
        public int NumberOfUsers { get; set; }
        
        /// <summary>
        /// This Required has no resource key, so its error text is the framework default, not a
        /// CyvovoID resource.
        /// </summary>
        [Required]
        public string ProductID { get; set; }

        [Display(Name = "VPSProductOrderProductsUsed", ResourceType = typeof(CyvovoID))]
        public string ProductsUsed { get; set; }

        /// <summary>
        /// No attribute here rejects false, so an order without license acceptance passes these
        /// checks.
        /// </summary>
        [Display(Name = "VPSProductOrderLicenseAcception", ResourceType = typeof(CyvovoID))]
        public bool LicenseAccepted { get; set; }

        /// <summary>
        /// InvoiceAddress stays Required whatever this flag holds, so setting it does not make an
        /// invoice address optional.
        /// </summary>
        [Display(Name = "VPSProductOrderSameAsCompanyAddress", ResourceType = typeof(CyvovoID))]
        public bool SameAsCompanyAddress { get; set; }
    }
}
