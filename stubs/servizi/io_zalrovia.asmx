<%@ WebService Class="Servizi.IO_ZALROVIA, Servizi" %>
