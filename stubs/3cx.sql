-- Stands in for the call log of the shops' phone system (3CX), a schema `3cx` that the phone system keeps
-- on the same server: only the table and the columns that Lista_Contatti.getChiamate_3cx_Lavorazioni reads
-- (one row a call: the contact's number, the operator's extension, when, and tipo2 1 = made, 2 = not answered).
drop database if exists 3cx; create database 3cx;
CREATE TABLE 3cx.chiamate (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `numero` varchar(255) DEFAULT '',
  `interno` varchar(50) DEFAULT '',
  `data_chiamata` datetime NULL,
  `tipo2` int DEFAULT 0
) DEFAULT CHARSET=latin1;
