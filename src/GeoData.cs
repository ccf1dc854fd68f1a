/*
 * Holds a geolocation JSON response. CreateFromJSON fills the public fields by name through
 * JsonUtility, and SuccessResult is the status string to compare against.
 */
using UnityEngine;

/**
 * Represents the GeoData response from external API
 */
public class GeoData {
    public string status;
    public string countryCode;
    public string country;
    public string query;

    /**
     * CONSTANTS
     */
    public const string SuccessResult = "success";

    public GeoData()
      {
        this.status = string.Empty;
        this.countryCode = string.Empty;
        this.country = string.Empty;
        this.query = string.Empty;


      }

  public static GeoData CreateFromJSON(string jsonString)
      {
        return JsonUtility.FromJson<GeoData>(jsonString);
      }

}
