/*
 * Base row view model that decides whether a list row passes the list's text filter and its
 * selected category.
 */
using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop.List
{
    public abstract class GenericListItem_VM : Base_VM
    {
        public abstract bool MeetsFilter(string filter);
        public string CategoryDescription { get; set; }

        /// <summary>
        /// Null or "null" matches every row, "Uncategorised" matches a missing, empty or "(no
        /// category)" description, and any other value needs an exact match.
        /// </summary>
        public bool MeetsCategory(string cat)
        {
            if (cat == null)
                return true;

            if (cat == "null")
                return true;

            else if (cat == "Uncategorised")
            {
                return CategoryDescription == null || CategoryDescription.Length == 0 || CategoryDescription == "(no category)";
            }
            else
                return CategoryDescription == cat;
        }
    }
}
