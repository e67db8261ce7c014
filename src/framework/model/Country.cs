/*
 * Holds a country name that is set once in the constructor and read-only afterwards.
 */
namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Страна (строка статистики)
    /// </summary>
    public class Country
    {
        public Country(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
