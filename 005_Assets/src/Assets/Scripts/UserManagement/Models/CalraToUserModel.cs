/*
 * Local-database record for a signed-in user. It holds the tokens, their expiry, the language and
 * the content-maker mode, and points to its LoginDataModel row through LoginDataId. The LoginData
 * object is not a stored column, so it must be attached in code before IsContentMaker is read.
 */
using Newtonsoft.Json;
using CalraTo.Data.Attributes;
using CalraTo.LocalizationManagement;
using System;
using SQLite;

namespace CalraTo.UserManagement.Models {
    // MODEL FOR LOCAL DATABASE
    [CalraToDbTable("CalraToUsers")]
    public class CalraToUserModel : IUserModel {

        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int LocalUserId { get; set; }

        public CalraToUserModel() { }

        [Ignore]
        public LoginDataModel LoginData { get; set; }

        public bool CMMode { get; set; }

        [Ignore]
        public bool IsContentMaker {
            get {
				return this.LoginData.HaveRole(LoginDataModel.Roles.PresentationEditor);
			}
		}

		public string LanguageIso { get; set; }

		public void SetDefaultLanguage() {
			this.LanguageIso = LocalizationController.GetCurrentSystemLanguageIso();
		}

		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }

		public DateTime Expired { get; set; }

		public int LoginDataId { get; set; }

        [Ignore]
        public bool IsAuthorized {
            get {
                // Expired is compared with the UTC clock, so an unset Expired (DateTime.MinValue)
                // counts as not authorized.
                return DateTime.UtcNow < this.Expired;
            }
        }


    }
}
