<%@ Application Inherits="ElevatorApiEx.WebApiApplication" Language="C#" %>
