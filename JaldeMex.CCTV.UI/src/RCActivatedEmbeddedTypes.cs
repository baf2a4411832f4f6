namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// The editor kinds a list cell can activate; None is the default.
	/// </summary>
	public enum RCActivatedEmbeddedTypes
	{
		None,
		UserType,
		TextBox,
		ComboBox,
		DateTimePicker,
        

    }

}
