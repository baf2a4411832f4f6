namespace VideoWall.Web.Quorum
{
    public partial class Devices
    {
        protected global::System.Web.UI.WebControls.Table maintable;

        protected global::System.Web.UI.WebControls.TableRow platform_row;

        protected global::System.Web.UI.WebControls.TableCell TableCell7;

        protected global::System.Web.UI.WebControls.Label Label4;

        protected global::System.Web.UI.WebControls.TableCell TableCell8;

        protected global::System.Web.UI.WebControls.DropDownList PlatformList;

        protected global::System.Web.UI.WebControls.TableRow param_insertion_row;

        protected global::System.Web.UI.WebControls.TableCell TableCell1;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.TableCell TableCell2;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.TableRow add_device_row;

        protected global::System.Web.UI.WebControls.TableCell TableCell19;

        protected global::System.Web.UI.WebControls.Button AddDevice;

        protected global::System.Web.UI.WebControls.TableCell TableCell20;

        protected global::System.Web.UI.WebControls.Label ErrorLabel;

        protected global::System.Web.UI.WebControls.Table DeviceTable;
    }
}
