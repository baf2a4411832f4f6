namespace Galvoza.Core.Ptz
{
}//END namespace
