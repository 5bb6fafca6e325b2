using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

/// <summary>
/// The user's settings (options menus, volumes, language...), as named values kept in the
/// platform's storage for the user.
/// </summary>
public class UserProfile
{
    private readonly Dictionary<string, string> values;

    /// <summary>
    /// A profile with the values of <paramref name="json"/> (from <see cref="ToJson"/>), or with
    /// none when it is null.
    /// </summary>
    public UserProfile(string json)
    {
        this.values = json == null ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(json);
    }

    /// <summary>
    /// The int stored under <paramref name="key"/>, or <paramref name="defaultValue"/>.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
        return this.values.TryGetValue(key, out string value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    /// <summary>
    /// Stores an int under <paramref name="key"/>.
    /// </summary>
    public void SetInt(string key, int value)
    {
        this.values[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The float stored under <paramref name="key"/>, or <paramref name="defaultValue"/>.
    /// </summary>
    public float GetFloat(string key, float defaultValue)
    {
        return this.values.TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    /// <summary>
    /// Stores a float under <paramref name="key"/>.
    /// </summary>
    public void SetFloat(string key, float value)
    {
        this.values[key] = value.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The bool stored under <paramref name="key"/>, or <paramref name="defaultValue"/>.
    /// </summary>
    public bool GetBool(string key, bool defaultValue)
    {
        return this.values.TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;
    }

    /// <summary>
    /// Stores a bool under <paramref name="key"/>.
    /// </summary>
    public void SetBool(string key, bool value)
    {
        this.values[key] = value ? bool.TrueString : bool.FalseString;
    }

    /// <summary>
    /// Forgets every value.
    /// </summary>
    public void DeleteAllKeys()
    {
        this.values.Clear();
    }

    /// <summary>
    /// The values as JSON, for storage.
    /// </summary>
    public string ToJson()
    {
        return JsonSerializer.Serialize(this.values);
    }
}
