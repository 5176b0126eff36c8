-- IxroVio: dati di partenza (profili, applicazioni, operazioni, un dominio con un'unita', l'amministratore, tabelle di riferimento)
INSERT INTO ts_pro VALUES (1,'Amministratore'),(2,'Superutente'),(3,'Utente'),(4,'Visitatore');
INSERT INTO ts_app VALUES (1,'Informazioni','welcome'),(20,'Sistema','sys'),(30,'Import/Export dei dati','xio'),
  (40,'Configurazione','cfg'),(50,'Servizi Sanitari','svc'),(55,'Cartella dei pazienti','per'),(60,'Contabilita''','acm');
INSERT INTO ts_op VALUES
  (2,'Home','welcome',NULL,4),(3,'Avvio applicazione','welcome','start',4),(4,'Fine sessione','welcome','logout',4),
  (5,'Preferenze di lavoro','welcome','woedit',4),(6,'Salva preferenze','welcome','wosave',4),
  (10,'Anagrafe','ana',NULL,4),(11,'Ricerca in anagrafe','ana','search',4),(12,'Esito ricerca','ana','list',4),(13,'Dettaglio anagrafico','ana','edit',4),
  (14,'Importa anagrafica','ana','import',3),(15,'Salva anagrafica','ana','save',3),(16,'Cartella','ana','card',4),
  (20,'Servizio','svc',NULL,4),(21,'Pazienti in carico','svc','list',4),(22,'Elenchi','svc','search',4),(23,'Cambio di stato','svc','status',4),
  (24,'Contatti','svc','history',4),(25,'Cartella','per',NULL,4),(26,'Elenchi','per','search',4),(27,'Contatti','per','history',4),
  (30,'Fascicolo','fas','edit',4),(31,'Salva fascicolo','fas','save',3),(35,'Erogazione','erz','edit',4),(36,'Salva erogazione','erz','save',3),
  (40,'Comuni di domicilio','look','comdom',4),(41,'Comuni di residenza','look','comres',4),(42,'Anagrafiche','look','ana',4),
  (43,'Attivita''','look','att',4),(44,'Attivita'' erogabili','look','atterb',4),(45,'Comuni di nascita','look','comnas',4),
  (46,'Elementi di tabella','look','elem',4),(47,'Documenti di erogazione','look','dcbe',4),(48,'Documenti di fascicolo','look','dcbf',4),
  (50,'Tipi di documento','doc','tpdoc',2),(51,'Moduli di visualizzazione','doc','tmplt',2),(52,'Nuovo documento','doc','edit_new',3),
  (53,'Modifica documento','doc','edit_upd',3),(54,'Salva documento','doc','save',3),(55,'Cancella documento','doc','del',3),
  (56,'Proteggi documento','doc','status',3),(57,'Collega documento','doc','link',3),(58,'Visualizza documento','doc','show',4),
  (60,'Sistema','sys',NULL,1),(61,'Log di sistema','sys','log',1),(62,'Cancella log','sys','logdel',1),(63,'Registro sessioni','sys','ses',1),
  (64,'Cancella sessione','sys','sesdel',1),(65,'Registro richieste','sys','req',1),
  (70,'Configurazione','cfg',NULL,4),(71,'Strumenti','cfg','menuh',4),(72,'Strutture','cfg','menus',4),(73,'Abilitazioni','cfg','menua',4),
  (74,'Prestazioni erogabili','cfg','unterb',3),(75,'Documenti utilizzabili','cfg','untdcb',3),(76,'Domini','cfg','dom',1),
  (77,'Utenti','cfg','ute',2),(78,'Unita'' operative','cfg','unt',2),(79,'Risorse','cfg','ris',2),(80,'Unita''/Risorse','cfg','untris',2),
  (81,'Utenti/Risorse','cfg','uteris',2),(82,'Utenti/Unita''','cfg','uteunt',2),(83,'Utenti abilitati','cfg','utes',2),
  (84,'Autorizzazioni utente','cfg','uteauth',2),
  (90,'Contabilita''','acm',NULL,4),(91,'Menu contabilita''','acm','menu',4),(92,'Movimenti','acm','movs',3),(93,'Carico movimenti','acm','load',3),
  (94,'Rapporti contabili','acm','rap',1),(95,'Utenti/Rapporti','acm','uterap',1),
  (100,'Import/Export','xio',NULL,4),(101,'Menu import/export','xio','menu',4),(102,'Definizione operazioni','xio','ioop',1),
  (103,'Operazioni autorizzate','xio','list',3),(104,'Esecuzione operazione','xio','run',3),
  (400,'Informazioni sui servizi','info','main',4),(401,'Servizi erogabili','info','erbs',4),(402,'Dettaglio del servizio','info','erb',4);
INSERT INTO ts_dom VALUES (1,'Azienda Sanitaria');
INSERT INTO ts_unt VALUES (1,'Ambulatorio di Cardiologia','CAR','AMB',1,0,'Via Roma 1','06 1234567','cardiologia@asl.example','2020-01-01',NULL);
INSERT INTO ts_ris VALUES (1,'Medico cardiologo','MED',1,'2020-01-01',NULL);
INSERT INTO tt_provincia VALUES (1,'RM'),(2,'MI');
INSERT INTO tt_comune VALUES (1,'ROMA','H501',NULL,1),(2,'MILANO','F205',NULL,2);
INSERT INTO tt_cap VALUES (1,'00100'),(2,'20100');
INSERT INTO ta_ana (id_ana,cognome,nome,sesso,dt_nascita,id_comnas,codicefiscale,id_comres,id_capres,indirizzores,dt_reg)
  VALUES (1,'ROSSI','MARIO','M','1980-01-01',1,'RSSMRA80A01H501U',1,1,'Via Roma 1','2020-01-01');
INSERT INTO ta_anadom VALUES (1,1);
INSERT INTO ts_ute VALUES (1,1,1,'Amministratore del sistema','2020-01-01',NULL);
INSERT INTO ts_uteunt VALUES (1,1,1);
INSERT INTO ts_uteris VALUES (1,1,1);
INSERT INTO ts_untris VALUES (1,1,1);
INSERT INTO ts_auth VALUES (1,1,1),(1,20,1),(1,30,1),(1,40,1),(1,50,1),(1,55,1),(1,60,1);
INSERT INTO tp_tpatt VALUES (1,'Visite'),(2,'Diagnostica strumentale');
INSERT INTO tp_att VALUES (1,'Visita cardiologica',1),(2,'Elettrocardiogramma',2);
INSERT INTO tp_ctr VALUES (1,'Servizio Sanitario Nazionale','SSN','con impegnativa'),(2,'Libera professione','LP','a pagamento');
INSERT INTO tb_broker VALUES (1,'Sportello CUP',1,'CUP','P');
INSERT INTO tp_erb VALUES (1,1,1,1,'SSN',1,30,10),(2,2,1,1,'LP',1,15,2);
INSERT INTO tp_cnd VALUES (1,'SSN','2020-01-01','TAR'),(1,'LP','2020-01-01','LIB');
INSERT INTO tp_lis VALUES ('TAR',1,20.66,0),('TAR',2,11.62,0),('LIB',1,100,0),('LIB',2,50,0);
INSERT INTO tr_stato VALUES (1,'In attesa','AMB'),(2,'In visita','AMB');
INSERT INTO tr_regstato VALUES (1,'Accettazione',NULL,1,4),(2,'Chiamata',1,2,3),(3,'Dimissione',2,NULL,3);
INSERT INTO td_tab VALUES (1,'ESITO','Esito della visita',NULL,NULL);
INSERT INTO td_elem VALUES (1,1,'N','Normale',NULL),(2,1,'P','Patologico','da controllare');
INSERT INTO tc_rap VALUES (1,'Cassa e banca dell''ambulatorio','CB',1);
INSERT INTO tc_uterap VALUES (1,1,1);
INSERT INTO tc_mov VALUES (1,1,'2026-01-02','2026-01-02',500,'CASSA','F01','Fondo cassa','S'),(1,2,'2026-01-05','2026-01-05',2000,'BANCA','B01','Versamento iniziale','S'),
  (1,3,'2026-01-12','2026-01-12',-35.5,'CASSA','F02','Materiale di consumo',NULL),(1,4,'2026-01-20','2026-01-21',-120,'BANCA','B02','Canone utenze',NULL);
