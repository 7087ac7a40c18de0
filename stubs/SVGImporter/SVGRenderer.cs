// Stand-in for the SVG Importer plug-in (a renderer): the renderer keeps its colour, graphics and sorting
// layer; the assets are blank.
using UnityEngine;

namespace SVGImporter
{
	public class SVGAsset : Object
	{
	}

	public class SVGRenderer : Component
	{
		public Color color;
		public SVGAsset vectorGraphics;
		public int sortingLayerID;
	}
}
