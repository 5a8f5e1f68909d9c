/*
 * Table model of a share request, made up of recipient, subject, body and the ids of the selected
 * files.
 */
using Newtonsoft.Json;
using CalraTo.Data.Attributes;
using SQLite;

namespace CalraTo.ShareFilesManagement.Models
{
    [CalraToDbTable("SharedContent")]
    public class SharedContent
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public int MeetingLocalDbId { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Comma-joined copy of IdContents. SQLite ignores the array, so only this string is
        /// stored.
        /// </summary>
        public string IdContentsDb { get; set; }
        [Ignore]
        public int[] IdContents { get; set; }

        public SharedContent()
        {
        }
        
        /// <summary>
        /// MeetingLocalDbId is left at 0 here.
        /// </summary>
        public SharedContent(string To, string Subject, string Body, int[] IdContents)
        {
            this.Subject = Subject;
            this.Body = Body;
            this.To = To;
            this.IdContents = IdContents;
            SetIdContents(IdContents);
        }

        /// <summary>
        /// Needs a non-null array. For {3, 7, 12} the text is "3,7,12", and an empty array gives
        /// "". Both the string and the array are set, so they always agree after this call.
        /// </summary>
        public void SetIdContents(int[] values)
        {
            string ids = "";
            for (int i = 0; i < values.Length; i++)
            {
                ids += values[i].ToString();
                
                if(i < values.Length - 1)
                {
                    ids += ",";
                }
            }

            IdContentsDb = ids;
            IdContents = values;
        }

        public int[] GetIdContents()
        {
            return IdContents;
        }
    }
}
