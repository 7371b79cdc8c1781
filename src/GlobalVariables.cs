/*
 * Holds game state for the scene through a static main instance: play time, 2048-slot int
 * variables and bool switches, the objective, credits, saved entity parameters and the party. It
 * also provides text localization. New resets the state for a fresh game. Translate and
 * ReturnTraduction look text up in a map that ReadTranslations loads from a Resources text asset,
 * keyed by the normalized form from ClearTranslationKey. Strings not found there are recorded in a
 * per-language untranslated file under Application.dataPath. NextCompanion cycles through the
 * party members flagged canUseHDev.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalVariables : MonoBehaviour {

    [System.Serializable]
    public enum ObjectiveType {
        none,
        position,
        area
    }


    public double gameTime;
    /// <summary>
    /// New reallocates both arrays at this same size, so valid indices are 0–2047.
    /// </summary>
    public int[] variables = new int[2048];
    public bool[] switches = new bool[2048];
    public string place = "";
    public string mission = "";
    public int saveGameId;
    public ObjectiveType objectiveType;
    public string objectiveScene;
    public Vector3 objectivePosition = Vector3.zero;
    public float objectiveRadius;
    public int credits;
    public Dictionary<string, Entity.Parameters> savedEntities = new Dictionary<string, Entity.Parameters>();
    public Vector2 cameraRotation = Vector2.zero;
    public List<Entity> party;
    public AudioClip genericSwordSound;
    public string saveDeactivationScene;
    public string nextLevel = "";

    public string localizzation = "English";

    public bool canSave = true;

    public Dictionary<string, string> translationMap;
    private List<string> notTranslatedKeys;

    public static GlobalVariables main;

    private void Awake() {
        main = this;
    }

    // Start is called before the first frame update
    void Start () {

    }

    // Update is called once per frame
    void Update () {
        // Uses scaled deltaTime, so the count stops while Time.timeScale is 0.
        gameTime += Time.deltaTime;
    }

    private void OnDestroy() {
        main = null;
    }

    public void New() {

        gameTime = 0;

        saveGameId = 0;

        variables = new int[2048];
        switches = new bool[2048];

        nextLevel = "";

        place = "";
        mission = "";
        ResetObjective();
        credits = 0;
        savedEntities.Clear();
        // Requires party to be non-null, either set in the inspector or built by UpdateParty.
        party.Clear();

    }

    public void ResetObjective() {
        objectiveType = ObjectiveType.none;
        objectivePosition = Vector3.zero;
        objectiveRadius = 0;
        objectiveScene = SceneManager.GetActiveScene().name;
    }


    public string ReturnTraduction(string input) {

        // The map is loaded lazily on first lookup.
        if (translationMap == null)
            ReadTranslations();

        string output = input;
        string clearedKey = ClearTranslationKey(input);
        // Lookups use the normalized key, but misses are logged with the raw input text.
        if (translationMap.ContainsKey(clearedKey))
            output = translationMap[clearedKey];
        else if (!localizzation.Equals("English") || input.Contains("&")) {
            // The list is seeded from the existing untranslated file once per language, so earlier
            // entries survive the rewrite. SetLocalization resets it to null.
            if (notTranslatedKeys == null) {
                notTranslatedKeys = new List<string>();
                string path = NotTranslatedFile();
                if (System.IO.File.Exists(path)) {
                    string text;
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(path))
                        text = reader.ReadToEnd();

                    foreach (KeyValuePair<string, string> pair in ReadTranslationJson(text))
                        notTranslatedKeys.Add(pair.Key);
                }
            }
            // Each new, non-blank miss rewrites the whole file.
            if (!notTranslatedKeys.Contains(input) && !string.IsNullOrWhiteSpace(input)) {
                notTranslatedKeys.Add(input);
                WriteNotTranslatedKeys();
            }
        }

        return output;
    }

    public string NotTranslatedFile() {
        return Application.dataPath + "/Locale/Dictionary/" + localizzation + "_untranslated.json";
    }

    /// <summary>
    /// Removes spaces, commas, periods and newlines, then lowercases. For example, "Open the
    /// door.\n" becomes "openthedoor", so texts that differ only in those characters share one
    /// entry.
    /// </summary>
    public string ClearTranslationKey(string input) {
        string output = input;
        if (input != null && input.Length > 0) {
            output = output.Replace(" ", string.Empty);
            output = output.Replace(",", string.Empty);
            output = output.Replace(".", string.Empty);
            output = output.Replace("\n", string.Empty);
            output = output.ToLower();
        }
        return output;
    }

    public void SetLocalization(string loc) {
        localizzation = loc;
        notTranslatedKeys = null;
        ReadTranslations();
    }

    public void ReadTranslations() {
        if (translationMap == null)
            translationMap = new Dictionary<string, string>();
        else
            translationMap.Clear();

        TextAsset file = Resources.Load<TextAsset>("Text/Dictionary/" + localizzation);
        if (file != null)
            foreach (KeyValuePair<string, string> pair in ReadTranslationJson(file.text))
                translationMap[ClearTranslationKey(pair.Key)] = pair.Value;
    }

    /// <summary>
    /// Reads line by line, not as general JSON. Each line containing ':' is split on double quotes,
    /// and piece 1 is the key while piece 3 is the value. For example, "Hello":"Ciao", splits into
    /// [ ,Hello,:,Ciao,,] and yields Hello→Ciao. Keys and values therefore cannot contain a double
    /// quote. &lt;br&gt; becomes a newline, and a repeated raw key makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, string> ReadTranslationJson(string input) {

        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string[] lines = input.Split(new char[] { '\n' });
        for (int i = 0; i < lines.Length; i++) {
            if(lines[i].Contains(":")) {
                string[] splittedPlus = lines[i].Split(new char[] {'"'});
                if(splittedPlus.Length > 3 && !string.IsNullOrWhiteSpace(splittedPlus[1])) {
                    string key = splittedPlus[1];
                    string value = splittedPlus[3];
                    value = value.Replace("<br>", "\n");
                    dictionary.Add(key, value);
                }
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Writes every key with a trailing comma, which ReadTranslationJson accepts because it ignores
    /// structure. English entries use the key as the value; other languages get an empty value. Any
    /// exception is swallowed.
    /// </summary>
    public void WriteNotTranslatedKeys() {
        try {
            string path = NotTranslatedFile();
            string directory = Application.dataPath + "/Locale/Dictionary";
            if (!System.IO.Directory.Exists(directory)) {
                System.IO.Directory.CreateDirectory(directory);
            }
            if (!System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false);
            sw.WriteLine("{");
            for (int i = 0; i < notTranslatedKeys.Count; i++) {
                if (localizzation.Equals("English")) {
                    sw.WriteLine(" \"" + notTranslatedKeys[i] + "\":\"" + notTranslatedKeys[i] + "\",");
                } else {
                    sw.WriteLine(" \"" + notTranslatedKeys[i] + "\":\"\",");
                }
            }
            sw.WriteLine("}");
            sw.Close();
        } catch {
        }
    }


    /// <summary>
    /// Returns the input unchanged when there is no instance or the input is null or empty.
    /// </summary>
    public static string Translate(string input) {

        string output = input;

        if (main != null && !string.IsNullOrEmpty(input))
            output = main.ReturnTraduction(input);

        return output;
    }


    public void UpdateParty() {

        Entity[] entities = FindObjectsOfType<Entity>();
        if (party == null)
            party = new List<Entity>();
        else
            party.Clear();

        // The party is every found Entity whose team is "A".
        for (int e = 0; e < entities.Length; e++)
            if (entities[e].team == "A")
                party.Add(entities[e]);
    }

    /// <summary>
    /// Returns null unless at least two companions are usable. Selection steps from the current
    /// index and wraps around. With three usable companions, next from index 2 gives 0 and previous
    /// from 0 gives 2. If selected is not in the list, stepping starts from index 0, so next gives
    /// index 1 and previous gives the last.
    /// </summary>
    public Entity NextCompanion(bool next, Entity selected) {
        Entity candidate = null;

        if (party == null || party.Count == 0)
            UpdateParty();

        List<Entity> usableCompanions = new List<Entity>();

        for (int i = 0; i < party.Count; i++) {
            if (party[i].parameters.canUseHDev)
                usableCompanions.Add(party[i]);
        }

        if (usableCompanions.Count > 1) {

            int selectedIndex = 0;

            for (int i = 0; i < usableCompanions.Count; i++) {
                if (selected == usableCompanions[i]) {
                    selectedIndex = i;
                    break;
                }
            }

            if (next)
                selectedIndex++;
            else
                selectedIndex--;

            if (selectedIndex < 0)
                selectedIndex = usableCompanions.Count - 1;
            else if (selectedIndex >= usableCompanions.Count)
                selectedIndex = 0;

            candidate = usableCompanions[selectedIndex];
        }

        return candidate;
    }

}
