/*
 * Validates the VPS form models through DataAnnotations with no running service, so this class
 * joins no collection fixture. Errors returns the messages in validation order, and the assertions
 * compare them as exact arrays. Label reads the text that a property's DisplayAttribute resolves.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using AldaBex.Helpers;
using AldaBex.VPS.Models.CyvovoID;
using Xunit;

namespace AldaBex.Tests
{
    public class FormModelTests
    {
        private static List<string> Errors(object model)
        {
            var results = new List<ValidationResult>();
            // Passing true makes Validator check every attribute. With false only Required would
            // run, and the Compare and length messages below would be missing.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.Select(r => r.ErrorMessage).ToList();
        }

        private static string Label<T>(string property)
        {
            // GetName, unlike reading Name, resolves the text through the attribute's resource
            // type when one is set.
            return typeof(T).GetProperty(property).GetCustomAttribute<DisplayAttribute>().GetName();
        }

        [Fact]
        public void EmptyUserGivesTheResourcedRequiredMessages()
        {
            // The three messages are compared in order, so adding a required property or
            // reordering them changes this result.
            Assert.Equal(new[] { "Please enter your first name.", "Please enter your last name.", "Please enter your email address." },
                Errors(new VPSUserDTO()).ToArray());
        }

        [Fact]
        public void MismatchedEmailAndShortPasswordGiveTheirMessages()
        {
            // Required fields are filled, the two emails differ, and the five-character password
            // falls below the range of 6 to 100 named in the message.
            var user = new VPSUserDTO { FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.org", EmailConfirm = "ada@example.com", Password = "abcde", ConfirmPassword = "abcde" };
            Assert.Equal(new[] { "The email addresses do not match.", "The password must be between 6 and 100 characters long." }, Errors(user).ToArray());
        }

        [Fact]
        public void LabelsComeFromTheResources()
        {
            Assert.Equal("Login name", Label<VPSUserDTO>(nameof(VPSUserDTO.LoginName)));
            Assert.Equal("Customer name", Label<VPSProductOrder>(nameof(VPSProductOrder.CustomerName)));
            Assert.Equal("Middle name", Label<VPSUserProfileDTO>(nameof(VPSUserProfileDTO.MiddleName)));
            Assert.Equal("New login name", Label<VPSCyvovoIDDTO>(nameof(VPSCyvovoIDDTO.LoginName)));
            Assert.Equal("Market", Label<VPSPreferencesDto>(nameof(VPSPreferencesDto.Markets)));
            // The last message is the framework's default Required text, so ProductID carries no
            // resourced message.
            Assert.Equal(new[] { "Please enter the customer name.", "Please enter the invoice address.", "Please enter the company address.", "The ProductID field is required." },
                Errors(new VPSProductOrder()).ToArray());
        }

        [Fact]
        public void UniqueCyvovoIDPassesOnTheServerAndGivesItsClientRule()
        {
            // Server-side validation of this DTO with a login name and password gives no errors.
            Assert.Empty(Errors(new VPSCyvovoIDDTO { LoginName = "ada", Password = "secret" }));

            // A null accessor gives metadata for LoginName without a model instance.
            ModelMetadata metadata = ModelMetadataProviders.Current.GetMetadataForProperty(null, typeof(VPSUserDTO), nameof(VPSUserDTO.LoginName));
            // Exactly one client rule is expected. MVC's unobtrusive validation requires the
            // ValidationType to be lowercase.
            ModelClientValidationRule rule = Assert.Single(new UniqueCyvovoID().GetClientValidationRules(metadata, new ControllerContext()));
            Assert.Equal("uniquecyvovoid", rule.ValidationType);
            // The message inserts the property's display name, the same "Login name" checked
            // above.
            Assert.Equal("This Login name already exists.", rule.ErrorMessage);
        }
    }
}
