<%@ WebService Class="Servizi.Service1, Servizi" %>
