/*
 * Holds link data: one type carries descriptive fields and a category id, the other a single
 * required URL.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace MVCMongo.ViewModel.Submit
{
    public class UrlInfoViewModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageURl { get; set; }
        public string Tag { get; set; }
        public int CategoryId { get; set; }
        public string Url { get; set; }
    }
    public class Url_Info
    {
        /// <summary>
        /// A null, empty or whitespace-only Url fails validation with the message "*".
        /// </summary>
        [Required(ErrorMessage="*")]
        public string Url {get;set;}
        
    }
}
