/*
 * Marker that holds an OpenXml element together with an integer offset, and can be cleared or
 * copied from another marker.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	public class DocxModelToHdTplFormProcMkr
	{
		private OpenXmlElement _node;
		private int _txtOffset;

		public DocxModelToHdTplFormProcMkr()
		{
		}

		/// <summary>
		/// Copies both fields; the node reference is shared with the other marker, not cloned.
		/// </summary>
		public void Duplicate(DocxModelToHdTplFormProcMkr mkr)
		{
			_node = mkr._node;
			_txtOffset = mkr._txtOffset;
		}

		public void Clear()
		{
			_node = null;
			_txtOffset = 0;
		}

		public OpenXmlElement Node
		{
			get { return _node; }
			set { _node = value; }
		}
		public int TxtOffset
		{
			get { return _txtOffset; }
			set { _txtOffset = value; }
		}
	}
}
