<%@ Application Inherits="OnlineVoting.MvcApplication" Language="C#" %>
