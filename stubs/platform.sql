-- Schema of the platform database that the AlarmCenter.DataCenter stand-in uses.
create table dt_maintplc (serialnum text primary key, pic text);
