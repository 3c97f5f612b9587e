/*
 * Model class carrying one string property, m, with no behavior.
 */
using Model;
using System.Web;

namespace Elvevan.Models
{
    public class NewsL
    {
        public string m { get; set; }
    }
}
