using UnityEngine;

/// <summary>
/// The aim and draw settings the shooters read and the developers' PanelEditor edits: one set per
/// aiming type, kept in PlayerPrefs once saved.
/// </summary>
public class AimHelper
{
    const string PREFS_TYPE_KEY = "AimHelper_Type";
    const string PREFS_DATA_KEY = "AimHelper_Data_";

    public enum Type
    {
        ORG = 0,
        NEW,
    }

    /// <summary>
    /// PanelEditor lists and edits every public field, so all of them are floats.
    /// </summary>
    [System.Serializable]
    public class AimData
    {
        /// <summary>
        /// Degrees the aim turns per screen pixel dragged.
        /// </summary>
        public float aimRateX;
        public float aimRateY;
        /// <summary>
        /// Seconds from the start of the drag to a full draw.
        /// </summary>
        public float pullTime;
        /// <summary>
        /// Seconds an AI holds the full draw before it lets go.
        /// </summary>
        public float holdTime;

        public static AimData GetDefault(Type type)
        {
            switch (type)
            {
                case Type.NEW:
                    return new AimData { aimRateX = 0.003f, aimRateY = 0.003f, pullTime = 0.5f, holdTime = 0.5f };
                default:
                    return new AimData { aimRateX = 0.004f, aimRateY = 0.004f, pullTime = 0.8f, holdTime = 0.7f };
            }
        }
    }

    /// <summary>
    /// Suffix of the arm's motion clips ("_B" for the second set of the new aiming).
    /// </summary>
    public static string str_ext_motion = string.Empty;

    public Type type { get; private set; }
    public AimData aimData { get; private set; }

    public AimHelper()
    {
        ChangeType((Type)PlayerPrefs.GetInt(PREFS_TYPE_KEY, (int)Type.ORG));
    }

    public void ChangeType(Type new_type)
    {
        type = new_type;
        PlayerPrefs.SetInt(PREFS_TYPE_KEY, (int)type);
        string saved = PlayerPrefs.GetString(PREFS_DATA_KEY + type, string.Empty);
        aimData = string.IsNullOrEmpty(saved) ? AimData.GetDefault(type) : JsonUtility.FromJson<AimData>(saved);
    }

    public void Save()
    {
        PlayerPrefs.SetString(PREFS_DATA_KEY + type, JsonUtility.ToJson(aimData));
    }

    /// <summary>
    /// Back to the type's defaults, forgetting what was saved for it.
    /// </summary>
    public void Reset()
    {
        PlayerPrefs.DeleteKey(PREFS_DATA_KEY + type);
        aimData = AimData.GetDefault(type);
    }
}
