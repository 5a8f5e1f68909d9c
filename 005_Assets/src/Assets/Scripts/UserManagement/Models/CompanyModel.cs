/*
 * Company identifier and name, nested inside UserInfoModel.
 */
namespace CalraTo.UserManagement.Models
{
    public class CompanyModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
