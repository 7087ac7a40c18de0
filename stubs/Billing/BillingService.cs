// Stand-in for the app store's billing service: it answers unpaid. Only a test's own call marks a product
// as bought.
using System.Collections.Generic;

namespace Billing
{
	public static class BillingService
	{
		private static readonly HashSet<int> bought = new HashSet<int>();

		public static bool IsOwned(int _productId)
		{
			return bought.Contains(_productId);
		}

		/// <summary>
		/// The stand-in's own, for tests only: the store reports the product as bought.
		/// </summary>
		public static void MarkBoughtForTest(int _productId)
		{
			bought.Add(_productId);
		}

		internal static void Reset()
		{
			bought.Clear();
		}
	}
}
