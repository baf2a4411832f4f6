/*
 * A type converter that lets the designer serialize an RCColumn as code by describing it as a call
 * to RCColumn's parameterless constructor.
 */
namespace JaldeMex.CCTV.UI
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.ComponentModel.Design;
	using System.Reflection;

	public class RCColumnConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(destinationType == typeof(InstanceDescriptor))
				return true;
			else
				return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(
			ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture,
			object value,
			Type destinationType)
		{
			if(destinationType == typeof(InstanceDescriptor) && value is RCColumn)
			{
                RCColumn pColumn = (RCColumn)value;
				ConstructorInfo convert = typeof(RCColumn).GetConstructor(new Type[0]);
                	
				//use the parameterless constructor to recreate the object
				if( null != convert ) 
				{
					// Passing false for isComplete tells the serializer that the constructor alone
					// does not restore the column, so it also emits property assignments.
					return new InstanceDescriptor(convert, null, false);
				}				
			}
			
			// Other target types, values that are not RCColumn, or a missing parameterless
			// constructor fall back to the base conversion.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
