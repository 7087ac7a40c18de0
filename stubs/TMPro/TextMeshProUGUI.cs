// Stand-in for TextMesh Pro's UI label (a renderer): keeps its text and prints each new text with its
// object's name, so the console shows what the screen would.
using System;
using UnityEngine;

namespace TMPro
{
	public class TextMeshProUGUI : Behaviour
	{
		[SerializeField]
		private string shownText = "";

		public string text {
			get { return shownText; }
			set {
				if(shownText != value) {
					shownText = value;
					Console.WriteLine("[" + name + "] " + value);
				}
			}
		}
	}
}
