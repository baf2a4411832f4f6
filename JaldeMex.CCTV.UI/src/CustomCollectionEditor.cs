/*
 * A design-time collection editor for RCControlList columns. It names each new column "ColumnN"
 * and refreshes the owning list once editing ends.
 */
namespace JaldeMex.CCTV.UI
{
    using System;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.ComponentModel.Design;
    using System.ComponentModel;

	internal class CustomCollectionEditor : CollectionEditor
	{
		private int m_nUnique = 1;

		public CustomCollectionEditor(Type type) : base(type)
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider isp, object value)
		{
            // This cast requires that the editor is attached only to a property of an
            // RCControlList. Any other owner throws InvalidCastException.
            RCControlList pRoot = (RCControlList)context.Instance;
			// The list is refreshed after the base dialog closes, so the control redraws with the
			// edited columns.
			object obRet = base.EditValue(context, isp, value);

			pRoot.Refresh();

			return obRet;
		}

		protected override object CreateInstance(Type itemType)
		{
			string strName;
			object[] aColumns;

			// m_nUnique persists across calls, so successive new columns in one editor get
			// Column1, Column2 and so on.
			do
			{
				strName = "Column" + m_nUnique.ToString();
				aColumns = GetItems(strName);

				m_nUnique++;
			} while(aColumns.Length != 0);

			// The item type must be RCColumn, or the cast below throws.
			object obRet = base.CreateInstance(itemType);

			((RCColumn)obRet).Name = strName;

			return obRet;
		}
	}
}
