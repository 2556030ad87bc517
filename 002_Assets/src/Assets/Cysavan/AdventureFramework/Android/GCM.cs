/*
 * Registers the device for Google Cloud Messaging with SenderId. When registration succeeds and
 * the user is logged in, it posts the push token together with the auth token to
 * User/UpdatePushToken, with up to two retries. The success listener is attached only while the
 * component is enabled, so a token that arrives while it is disabled is not sent.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Cysavan.AdventureFramework.Android {
    public class GCM : SweetMonoBehaviour {
        public string SenderId;

        void OnEnable() {
            GoogleCloudMessagingManager.registrationSucceededEvent += OnRegistrationSucceeded;
        }

        void OnDisable() {
            GoogleCloudMessagingManager.registrationSucceededEvent -= OnRegistrationSucceeded;
        }

        private void OnRegistrationSucceeded(string token) {
            // A token received before login is not sent and is not kept for later.
            if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
                return;

            var dict = new Hashtable() {
                { "Token", AdventureFrameworkGrandWizard.Instance.AuthToken },
                { "AndroidPushToken", token }
            };

            var request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "User/UpdatePushToken/", dict) { maximumRetryCount = 2 };
            request.Send();
        }

        public void Register() {
            if (string.IsNullOrEmpty(SenderId)) {
                Debug.LogError("GCM: Missing SenderId");
                return;
            }

            GoogleCloudMessaging.register(SenderId);
        }
    }
}
