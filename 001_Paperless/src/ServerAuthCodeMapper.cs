namespace Obberio
{
    public enum ServerAuthResponseStatus
    {
        Success,
		Exception_Authentication,
		Exception_Offline,
		Exception_UpgradeRequired,
		Exception_InternalServerError,
		Exception_Default
    }
}
