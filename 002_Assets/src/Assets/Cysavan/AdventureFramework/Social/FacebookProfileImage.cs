/*
 * Holds a social profile picture and its source, and counts as loaded once a texture is assigned.
 */
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.Social {
	public class FacebookProfileImage {
		public Texture2D Texture { get; set; }
		public string FacebookId { get; set; }
		public string PictureUrl { get; set; }
		public bool IsLoaded {
			get {
				return (Texture != null);
			}
		}
        public bool IsInvitableFriend { get; set; }
	}
}
