/*
 * Local-database record of a user's server profile, filled from a UserInfoModel by the constructor
 * or by Update. Role names become bits of a flag enum stored in the single RoleByte column.
 * Provider claim strings are stored as a JSON string column, from which the Providers list is
 * parsed and cached; the IsLoggedWith checks read that cached list.
 */
using Newtonsoft.Json;
using CalraTo.Data.Attributes;
using System;
using System.Collections.Generic;
using SQLite;

namespace CalraTo.UserManagement.Models {
    // MODEL FOR LOCAL DATABASE
    [CalraToDbTable("LoginDatas")]
    public class LoginDataModel {
        /// <summary>
        /// Each role is one bit, so several roles fit in one byte. For example, 96 means
        /// PresentationManager (32) plus PresentationEditor (64).
        /// </summary>
        [Flags]
        public enum Roles : byte {
            JalbetoAdmin = 1,
            WebAdmin = 2,
            AccountManager = 4,
            PresentationUploader = 8,
            FolderManager = 16,
            PresentationManager = 32,
            PresentationEditor = 64,
        }

        public LoginDataModel() { }

        public LoginDataModel(string username, string password, bool keepMe = true) {
            UserName = username;
            Password = password;
            KeepMe = keepMe;
        }

		public bool HaveRole(Roles role) {
			// Returns true when any bit of role is set in Role. With Role 96,
			// HaveRole(PresentationEditor) gives 96 & 64 = 64, so it is true; a combined mask is
			// true if only one of its bits matches.
			return (this.Role & role) != 0;
		}

		/// <summary>
		/// uInfo.Company must be non-null. Empty names, company fields and email are skipped, which
		/// leaves those properties null.
		/// </summary>
		public LoginDataModel(UserInfoModel uInfo) {
			this.ID = uInfo.Id;

			if (!String.IsNullOrEmpty(uInfo.Firstname))
				this.Name = uInfo.Firstname;

			if (!String.IsNullOrEmpty(uInfo.Lastname))
				this.Surname = uInfo.Lastname;

			this.LastLogin = DateTime.UtcNow;

			if (!String.IsNullOrEmpty(uInfo.Company.Name)) {
				this.CompanyName = uInfo.Company.Name;
			}

			if (!String.IsNullOrEmpty(uInfo.Company.Id)) {
				this.IdCompany = uInfo.Company.Id;
			}


			if (!String.IsNullOrEmpty(uInfo.Email))
				this.Email = uInfo.Email;

			this.IdUser = uInfo.IdUser;


			SetRoles(uInfo.Roles);
			SetProviders(uInfo.ClaimTypes);

		}

		/// <summary>
		/// Maps the same fields as the constructor but keeps ID. Empty incoming fields keep the old
		/// values, roles are rebuilt from scratch, and providers are replaced only when ClaimTypes
		/// is non-null.
		/// </summary>
		public void Update(UserInfoModel uInfo) {

			if (!String.IsNullOrEmpty(uInfo.Firstname))
				this.Name = uInfo.Firstname;

			if (!String.IsNullOrEmpty(uInfo.Lastname))
				this.Surname = uInfo.Lastname;

			this.LastLogin = DateTime.UtcNow;

			if (!String.IsNullOrEmpty(uInfo.Company.Name)) {
				this.CompanyName = uInfo.Company.Name;
			}

			if (!String.IsNullOrEmpty(uInfo.Company.Id)) {
				this.IdCompany = uInfo.Company.Id;
			}

			if (!String.IsNullOrEmpty(uInfo.Email))
				this.Email = uInfo.Email;

			this.IdUser = uInfo.IdUser;


			SetRoles(uInfo.Roles);
			SetProviders(uInfo.ClaimTypes);

		}



		public enum ProvidersEnum {
			SalesForce, 
			Pipedrive
        }



		//SQLite does not support lists/arrays
		private List<ProvidersEnum> m_Providers;
		private string m_ProviderJson;

		[UniqueAttribute, PrimaryKey]
		public int ID { get; set; }	

		public string IdUser { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }

		public string Name { get; set; }

		public string Surname { get; set; }

		public DateTime LastLogin { get; set; }

		[Ignore]
		public Roles Role { get { return (Roles)this.RoleByte; } set { this.RoleByte = (byte)value; } }
		public byte RoleByte { get; set; }

		[Ignore]
		public bool IsLoggedWithPipedrive {
			get { return this.Providers != null && this.Providers.Contains(ProvidersEnum.Pipedrive); }
		}

		[Ignore]
		public bool IsLoggedWithSalesForce {
			get { return this.Providers != null && this.Providers.Contains(ProvidersEnum.SalesForce); }
		}

		[Ignore]
		public bool IsLoggedWithCrm {
			get { return IsLoggedWithPipedrive || IsLoggedWithSalesForce; }
		}

		[Ignore]
		public List<ProvidersEnum> Providers {
			get {
				// An empty ProviderJson gives null rather than an empty list, even if an older
				// cached list remains.
				if(string.IsNullOrEmpty(this.ProviderJson)) {
					return null;
                }

				// Parses again when the cache is null or empty. A JSON list with no known claims
				// yields an empty list, so it is parsed again on every read.
				if (this.m_Providers == null || this.m_Providers.Count == 0) {
					var tmpProviders = JsonConvert.DeserializeObject<List<string>>(this.ProviderJson);
					this.m_Providers = ConvertToProviders(tmpProviders);
				}


				return this.m_Providers;
			}
		}

		public string ProviderJson {
			get {
				return this.m_ProviderJson;
			}
			// Setting the JSON also rebuilds the cached list, so the cache follows the last
			// non-empty value set.
			set {
				this.m_ProviderJson = value;
				if(string.IsNullOrEmpty(value)) {
					return;
                }

				var tmpProviders = JsonConvert.DeserializeObject<List<string>>(value);
				this.m_Providers = ConvertToProviders(tmpProviders);
			}
		}

		public string CompanyName { get; set; }
		public string IdCompany { get; set; }
		public string Email { get; set; }

		[JsonIgnore]
		public bool KeepMe { get; set; }

		private void SetRoles(List<string> roles) {
			// Clears all bits first. Each name is added only if it exactly matches a Roles member
			// name, so unknown roles are dropped; the list must be non-null.
			this.Role = 0;
			foreach (var item in roles) {
				if (Enum.IsDefined(typeof(Roles), item)) {
					this.Role |= (Roles)Enum.Parse(typeof(Roles), item);
				}
			}
		}

		private void SetProviders(List<string> providers) {
			// A null list leaves the earlier providers unchanged.
			if (providers != null) {
				this.ProviderJson = JsonConvert.SerializeObject(providers);
			}
		}

		private List<ProvidersEnum> ConvertToProviders(List<string> providers) {
			var list = new List<ProvidersEnum>();
			
			// Only the two known claim strings map to providers, each added once, and other
			// strings are ignored. For example, pdtoken, sftoken, pdtoken gives Pipedrive,
			// SalesForce.
			foreach (var item in providers) {
				switch (item)
				{
					case "calrato/sftoken":
						if (list.Contains(ProvidersEnum.SalesForce)) {
							continue;
						}
						list.Add(ProvidersEnum.SalesForce);
					break;

					case "calrato/pdtoken":
						if (!list.Contains(ProvidersEnum.Pipedrive)) {
							list.Add(ProvidersEnum.Pipedrive);
						}
						break;

				}
			}

			return list;

		}

	}
}
