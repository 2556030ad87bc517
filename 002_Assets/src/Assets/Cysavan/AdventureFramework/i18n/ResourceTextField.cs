using Assets.Cysavan.Helpers;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.i18n
{
    [RequireComponent(typeof(TextMesh))]
    public class ResourceTextField : SweetMonoBehaviour
    {
		// The key used to lookup the translated string in the resources
		public string ResourceKey;
		public int MaxCharactersPerLine = 25;
        public void Start(){
            var textComponent = GetComponent<TextMesh>();
			// Init must have run before Start, or the static dictionaries are still null.
			var translatedText = TextResource.GetString(ResourceKey);
			// Wraps at MaxCharactersPerLine characters per line.
			textComponent.text = TextHelper.Wrap(translatedText, MaxCharactersPerLine);

		}
	}
}
