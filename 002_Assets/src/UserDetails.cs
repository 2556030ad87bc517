using System;
using System.Globalization;

/// <summary>
/// The UserDetails object. It is a model representation of the data associated with an end user.
/// </summary>
public class UserDetails 
{
	/// <summary>
	/// The user identifier
	/// </summary>
	public long UserId = -1;
	/// <summary>
	/// The facebook identifier, when user initiate his game with a facebook account
	/// </summary>
	public string FacebookId;
	
	/// <summary>
	/// The unique identifier, when user initiate his game with a email as identity
	/// </summary>
	public string UniqueId;
	
	/// <summary>
	/// The iOS notification token.
	/// </summary>
	public string IOSPushToken;
	
	public string AndroidPushToken;
	
	/// <summary>
	/// The user image.
	/// </summary>
	public string UserImage;
	
	/// <summary>
	/// The name.
	/// </summary>
	public string Name;
	
	/// <summary>
	/// The next life sent from server
	/// </summary>
	public DateTime NextLife;
	/// <summary>
	/// The seconds to the next life.
	/// </summary>
	public int SecondsToLife;
	/// <summary>
	/// The current level.
	/// </summary>
	public int CurrentLevel;
	/// <summary>
	/// The coins the user have.
	/// </summary>
	public int Coins;
    /// <summary>
    /// The flower dust that the user has
    /// </summary>
    public int FlowerDust;
	/// <summary>
	/// The max world unlocked.
	/// </summary>
	public int MaxWorldUnlocked;
	
	
	// we use this int to manage the avatar
	/// <summary>
	/// The avatar texture.
	/// </summary>
	public int AvatarTexture;

    /// <summary>
    /// The avatar parts and the daily bonus.
    /// </summary>
	public int AvatarHead, AvatarBody, AvatarExtra, DailyBonus;
	
	
    /// <summary>
    /// In case you wanna know if and how much lives does the user have.
    /// </summary>
    public int CurrentLives = 5;
	
    /// <summary>
    /// Used for the MaxLives cap.
    /// </summary>
    public int MaxLives = 5;

    /// <summary>
    /// For AB testing
    /// </summary>
    public string ABVariant = "b";
    /// <summary>
    /// Populates the object using the JSONObject response from a HTTP.Request.
    /// </summary>
    /// <param name='o'>
    /// A JSONObject with user data.
    /// </param>
    public void FillFromJSON(JSONObject o) 
	{	
		// Without a UserId the whole object is left unchanged.
		if (o["UserId"] == null)
			return;
		if(o["UserImage"] != null && o["UserImage"].type != JSONObject.Type.NULL && !string.IsNullOrEmpty(o["UserImage"].str)) 
			this.UserImage = o["UserImage"].str;		
			
		if(o["FacebookId"] != null && o["FacebookId"].type != JSONObject.Type.NULL) 
			this.FacebookId = o["FacebookId"].str;
			
		if(o["AdventureAccountId"] != null && o["AdventureAccountId"].type != JSONObject.Type.NULL) 
			this.UniqueId = o["AdventureAccountId"].str;

        if (o["AB"] != null && o["AB"].type != JSONObject.Type.NULL)
            this.ABVariant = o["AB"].str;

		// Later fields are read without null checks, so each of them must be in the JSON.
		this.UserId = (long)o["UserId"].n;
		this.IOSPushToken = o["IOSPushToken"].str;
		var token = o["AndroidPushToken"];
		if (token != null) 
			this.AndroidPushToken = token.str;
			
		this.Name = o["Name"].str;
		this.CurrentLives = (int)o["CurrentLives"].n;
		UserPrefs.SetInt("CurrentLives", CurrentLives);
		this.MaxLives = (int)o["MaxLives"].n;
		// MaxLives is never lower than 5.
		if(MaxLives < 5) 
			this.MaxLives = 5;
				
		// Parsed with the invariant culture, so the server's date format does not depend on the
		// device locale.
		this.NextLife = DateTime.Parse(o["NextLife"].str, CultureInfo.InvariantCulture);
		if(o["SecondsToLife"] != null && o["SecondsToLife"].type != JSONObject.Type.NULL)
		{
			this.SecondsToLife = (int)o["SecondsToLife"].n;
		}
		this.CurrentLevel = (int)o["CurrentLevel"].n;
		// Stored progress only moves forward; a lower server level does not overwrite local
		// progress.
		if(UserPrefs.GetInt("CurrentLevel", 0) < CurrentLevel)
		{
			UserPrefs.SetInt("CurrentLevel", CurrentLevel);
		}
		this.Coins = (int)o["Coins"].n;
		UserPrefs.SetInt("Coins", this.Coins);
        FlowerDustManager.Instance.TotalDust = (int)o["FlowerDust"].n;
        this.FlowerDust = FlowerDustManager.Instance.TotalDust;
		this.MaxWorldUnlocked = (int)o["MaxWorldUnlocked"].n;
		if(UserPrefs.GetInt("MaxWorldUnlocked", 0) < MaxWorldUnlocked)
		{
			UserPrefs.SetInt("MaxWorldUnlocked", MaxWorldUnlocked);
		}

        this.AvatarTexture = (int)o["AvatarTexture"].n;
        this.AvatarHead = (int)o["AvatarHead"].n;
        this.AvatarBody = (int)o["AvatarBody"].n;
        this.AvatarExtra = (int)o["AvatarExtra"].n;
        this.DailyBonus = (int)o["DailyBonus"].n;

	}
	/// <summary>
	/// Populates this object using the player preferences.
	/// </summary>
	public void FillFromUserPrefs() 
	{
		// Throws if the stored UserId is not numeric.
		this.UserId = Convert.ToInt64(UserPrefs.GetString("UserId", "-1"));
		this.FacebookId = UserPrefs.GetString("FacebookId", string.Empty);
		this.Name = UserPrefs.GetString("Name", string.Empty);
		this.MaxWorldUnlocked = UserPrefs.GetInt("MaxWorldUnlocked", 1);
		this.CurrentLevel = UserPrefs.GetInt("CurrentLevel", 0);
		this.Coins = UserPrefs.GetInt("Coins", 0);
		this.MaxLives = UserPrefs.GetInt("MaxLives", 5);
		if(MaxLives < 5)
			this.MaxLives = 5;

		this.CurrentLives = UserPrefs.GetInt("CurrentLives", 5);
	}
	
	public void SaveUserPrefs() 
	{
		UserPrefs.SetString("UserId", this.UserId.ToString());
		UserPrefs.SetString("FacebookId", this.FacebookId);
		UserPrefs.SetString("Name", this.Name);
		UserPrefs.SetInt("MaxWorldUnlocked", this.MaxWorldUnlocked);
		UserPrefs.SetInt("CurrentLevel", this.CurrentLevel);
		UserPrefs.SetInt("Coins", this.Coins);
	}
}
