/*
 * Copies the input field's text into MapGenerator.Seed when it parses as an integer and differs
 * from the current seed; any other text is ignored.
 */
using TMPro;

namespace IslandDefence
{
    public class MapCodeChangeListener : Meldelin.CBGGameObject
    {
        public void OnMapCodeChanged()
        {
            string value = GetComponent<TMP_InputField>().text;
            if (value != MapGenerator.Seed.ToString() && int.TryParse(value, out int result))
            {
                MapGenerator.Seed = result;
            }
        }
    }
}
