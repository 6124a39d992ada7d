/*
 * Defines a 256-entry colour map whose scaling fields come from ContinuousColorMapping, plus a
 * short Domain value; Clone copies the colours into a new array, so changing the copy's palette
 * leaves the original unchanged.
 */
using System;

namespace TT.Util
{
	[Serializable]
	public class EdvfColorMapping : ContinuousColorMapping, ICloneable
	{
		public const int BOGLU_NCMAP_COLRS = 256;

		public short Domain { get; set; }

		public EdvfColorMapping()
		{
			Colors = new System.Drawing.Color[BOGLU_NCMAP_COLRS];
		}

		public object Clone()
		{
			EdvfColorMapping cmap = new EdvfColorMapping();
			cmap.Domain = this.Domain;
			cmap.C1 = this.C1;
			cmap.C2 = this.C2;
			cmap.Colors = this.CloneColors(this.Colors);
			cmap.ScaleMode = this.ScaleMode;
			return cmap;
		}

		private System.Drawing.Color[] CloneColors(System.Drawing.Color[] inCols)
		{
			System.Drawing.Color[] outCols = new System.Drawing.Color[inCols.Length];
			for (int i = 0; i < inCols.Length; i++)
				outCols[i] = inCols[i];
			return outCols;
		}
	}


	
}
