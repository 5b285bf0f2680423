<%@ Application Language="C#" Inherits="TelreNo.AspNetGlobal" %>
<script runat="server">
    protected override void Application_Start(object sender, EventArgs e)
    {
        // Errors logged by AspNetGlobal.Application_Error also go to the alert service.
        TelreNo.Logger.WarnDomain = "example";
    }
</script>
