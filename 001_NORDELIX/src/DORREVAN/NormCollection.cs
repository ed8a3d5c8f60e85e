using System.Collections.Generic;

namespace NORDELIX.DORREVAN
    {
    /// <summary>
    /// Representation of criteria for standard selection in the form of a list of standards belonging to a category.
    /// </summary>
    public class NormCollection
        {
        /// <summary>
        /// Category that groups the standards listed in Normen.
        /// </summary>
        public Category Kategorie;                      // Criterion for standard selection or filtering
        public string Titel;                            // Description of the criterion
        public List<Norminfo> Normen;                   // All standards of the category

        public NormCollection(Category category)
            {
            Kategorie = category;
            Normen = new List<Norminfo>();
            }


        /// <summary>
        /// Groups standards by category and keeps their input order within each group. The three
        /// preset collections are always returned, even when empty.
        /// </summary>
        public static List<NormCollection> GetSortedCollections(List<Norminfo> norms)
            {
            // The deactivated collection starts at index 0. Its title stays empty, so it shows no
            // heading.
            var Collections = new List<NormCollection>(3)
                {
                new NormCollection(Category.Deaktiviert) { Titel = "" },                            // Placeholder for deactivated standards; has no heading
                new NormCollection(Category.W_400_2) { Titel = Core.Kategorietitel(Category.W_400_2) },
                new NormCollection(Category.G469) { Titel = Core.Kategorietitel(Category.G469) }
                };

            // The individual search criteria to be searched for are stated in the standards definition list. 
            // Created a corresponding sorted result list.
            foreach (Norminfo Item in norms)
                {
                NormCollection Collection = null;

                // Matches by category only. The first collection with the same category receives
                // the standard.
                for (int I = 0; I < Collections.Count; I++)
                    {
                    if (Collections[I].Kategorie == Item.Kategorie)
                        {
                        Collection = Collections[I];
                        break;
                        }
                    }

                if (Collection == null)
                    {
                    // A category not preset takes its title from the first standard seen with that
                    // category.
                    Collection = new NormCollection(Item.Kategorie)
                        {
                        Titel = Item.Kategorietitel
                        };
                    // A new category goes in front of the last collection only while that last
                    // collection is the deactivated one. Otherwise it is appended at the end.
                    if (Item.Kategorie != Category.Deaktiviert  && Collections[Collections.Count - 1].Kategorie == Category.Deaktiviert)
                        Collections.Insert(Collections.Count - 1, Collection);  // Only the deactivated standards go to the end
                    else
                        Collections.Add(Collection);
                    }

                // Every standard lands in exactly one collection, whether new or existing.
                Collection.Normen.Add(Item);
                }

            return Collections;
            }
        }
    }
