// Stand-in for the PlayStation Mobile store (UnityEngine.PSM): the in-app purchase dialog. It
// answers unpaid: a ticket is valid, and a purchase ends OK, only for a label that a test's own
// call to MarkPaid paid for. Nothing is written to disk, so nothing but that call can pay.
// A dialog finishes on the next frame; ULOCK1 is the one consumable product.
using System.Collections.Generic;
using UnityEngine.PSM.Environment;

namespace UnityEngine.PSM.Environment {
	public enum CommonDialogState {
		Running,
		Finished
	}

	public enum CommonDialogResult {
		OK,
		Cancelled
	}
}

namespace UnityEngine.PSM.Services {
	public enum InAppPurchaseTicketType {
		Normal,
		Consumable
	}

	public class InAppPurchaseProduct {
		public string Label { get; internal set; }
		/// <summary>The store lists no prices.</summary>
		public string Price { get { return null; } }
		public InAppPurchaseTicketType TicketType { get; internal set; }
		public bool IsTicketValid { get; internal set; }
		public int ConsumableTicketCount { get; internal set; }
	}

	public class InAppPurchaseDialog {
		// Paid tickets by data folder, so that each new folder (a fresh test) starts unpaid.
		static readonly Dictionary<string, Dictionary<string, int>> paid = new Dictionary<string, Dictionary<string, int>>();

		int finishedFrame = int.MaxValue;

		public CommonDialogState State {
			get { return Time.frameCount >= finishedFrame ? CommonDialogState.Finished : CommonDialogState.Running; }
		}

		public CommonDialogResult Result { get; private set; }
		public List<InAppPurchaseProduct> ProductList { get; private set; }

		public InAppPurchaseDialog() {
			ProductList = new List<InAppPurchaseProduct>();
		}

		static Dictionary<string, int> Tickets {
			get {
				Dictionary<string, int> tickets;
				if (!paid.TryGetValue(Application.persistentDataPath, out tickets))
					paid[Application.persistentDataPath] = tickets = new Dictionary<string, int>();
				return tickets;
			}
		}

		static int TicketCount(string label) {
			int count;
			return Tickets.TryGetValue(label, out count) ? count : 0;
		}

		/// <summary>Tests only: the player has paid for one more of this product.</summary>
		public static void MarkPaid(string label) {
			Tickets[label] = TicketCount(label) + 1;
		}

		void Finish(bool ok) {
			foreach (InAppPurchaseProduct product in ProductList) {
				int count = TicketCount(product.Label);
				product.IsTicketValid = product.TicketType == InAppPurchaseTicketType.Normal && count > 0;
				product.ConsumableTicketCount = product.TicketType == InAppPurchaseTicketType.Consumable ? count : 0;
			}
			finishedFrame = Time.frameCount + 1;
			Result = ok ? CommonDialogResult.OK : CommonDialogResult.Cancelled;
		}

		public void GetProductInfo(string[] labels) {
			ProductList.Clear();
			foreach (string label in labels)
				ProductList.Add(new InAppPurchaseProduct { Label = label, TicketType = label == "ULOCK1" ? InAppPurchaseTicketType.Consumable : InAppPurchaseTicketType.Normal });
			Finish(true);
		}

		public void GetTicketInfo() {
			Finish(true);
		}

		public void Purchase(string label) {
			Finish(TicketCount(label) > 0);
		}

		public void Consume(string label) {
			bool ok = TicketCount(label) > 0;
			if (ok)
				Tickets[label] = TicketCount(label) - 1;
			Finish(ok);
		}
	}
}
