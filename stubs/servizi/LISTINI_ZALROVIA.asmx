<%@ WebService Class="Servizi.LISTINI_ZALROVIA, Servizi" %>
