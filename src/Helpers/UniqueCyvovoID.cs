namespace AldaBex.Helpers
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Web;
	using System.Web.Mvc;
	using System.Web.SessionState;
	using System.ComponentModel.DataAnnotations;

	/// <summary>
	/// Validation attribute whose server-side check always passes; it only adds a client rule of
	/// type "uniquecyvovoid", so any uniqueness check must run in client script registered under
	/// that name.
	/// </summary>
	public class UniqueCyvovoID : ValidationAttribute, IClientValidatable
	{
		public UniqueCyvovoID()
		   : base("This {0} already exists.")
		{			
		}

		/// <summary>
		/// Returns success for every value, including null.
		/// </summary>
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			return ValidationResult.Success;
		}

		public IEnumerable<ModelClientValidationRule> GetClientValidationRules(ModelMetadata metadata, ControllerContext context)
		{
			var rule = new ModelClientValidationRule()
			{
				ErrorMessage = FormatErrorMessage(metadata.GetDisplayName()),
				ValidationType = "uniquecyvovoid"
			};

			yield return rule;
		}
	}
}
