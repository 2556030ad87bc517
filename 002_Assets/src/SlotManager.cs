/*
 * Sends a spin request to the server and turns the JSON reply into an RNGResult for the registered
 * SlotMachine. Spin starts the machine's timeout before sending, so a lost reply still ends in a
 * local roll through SlotMachine.Update. slotSpinDone copies the symbols and any optional reward
 * fields, overwrites the local dust total with the server's value and passes the result to
 * SpinResultDone.
 */
using System;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.Flowerpop.Enums.Extensions;

public class SlotManager {
	public const int SPIN_COST = 1000;
	public static SlotMachine currentSlot;

	public static void Spin(SlotMachine slot) {
		// The static callback has no machine argument, so it relies on this field to know where to
		// deliver the result.
		currentSlot = slot;
		currentSlot.SpinTimeout = SlotMachine.MAX_SPIN_TIMEOUT;
		HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "Spin/", AdventureFrameworkGrandWizard.Instance.TokenJSON);
		request.maximumRetryCount = 2;
		request.Send(slotSpinDone, 3000);
	}

	private static string baseUrl = "slot/";

	private static void slotSpinDone(HTTP.Request request) {
		if(request.response == null) {
			// workaround null request
			currentSlot.SpinResultDone(null);
			return;
		}

		JSONObject response = new JSONObject(request.response.Text);

		// A reply without Symbols is treated as an error and returns without delivering a result.
		// The timeout is still running, so the machine rolls locally once it expires.
		if(response["Symbols"] == null) {
			if(request.response.Text.ToLower().Contains("insufficient")) {
				FlowerDustManager.UseDust(0);
			}
			return;
		}

		RNGResult result = new RNGResult();

		result.Symbols = new int[response["Symbols"].list.Count];
		int i = 0;
		foreach(JSONObject symbol in response["Symbols"].list) {
			result.Symbols[i++] = (int)symbol.n;
		}

		result.FlowerDust = (int)response["FlowerDust"].n;
		// Optional fields are copied only when present with a nonzero type value; otherwise
		// RNGResult keeps its defaults.
		if(response["Texture"] != null && (int)response["Texture"].type != 0) {
			result.Texture = (int)response["Texture"].n;
		}
		if(response["Head"] != null && (int)response["Head"].type != 0) {
			result.Head = (int)response["Head"].n;
		}
		if(response["Body"] != null && (int)response["Body"].type != 0) {
			result.Body = (int)response["Body"].n;
		}
		if(response["Extra"] != null && (int)response["Extra"].type != 0) {
			result.Extra = (int)response["Extra"].n;
		}
		if(response["DustWin"] != null && (int)response["DustWin"].type != 0) {
			result.DustWin = (int)response["DustWin"].n;
		}
		if(response["GiftId"] != null && (int)response["GiftId"].type != 0) {
			result.GiftId = (long)response["GiftId"].n;
		}
		if(response["Boost"] != null && (int)response["Boost"].type != 0) {
			result.Boost = (int)response["Boost"].n;
		}
		if(response["BoostAmount"] != null && (int)response["BoostAmount"].type != 0) {
			result.BoostAmount = (int)response["BoostAmount"].n;
		}

		// The server's balance replaces the local total, which undoes the local deduction made in
		// SlotMachine.Spin.
		FlowerDustManager.Instance.TotalDust = result.FlowerDust;
		currentSlot.SpinResultDone(result);
	}

	public static bool HasSpins() {
		// The comparison is strict, so a balance of exactly 1000 returns false.
		return (FlowerDustManager.Instance.TotalDust > SPIN_COST);
	}
}
