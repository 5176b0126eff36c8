-- IxroVio: schema del database (MariaDB), tabelle e colonne usate dal codice in src/
-- sistema
CREATE TABLE ts_dom (id_dom INT PRIMARY KEY, ds_dom VARCHAR(100));
CREATE TABLE ts_pro (id_pro INT PRIMARY KEY, ds_pro VARCHAR(50));
CREATE TABLE ts_app (id_app INT PRIMARY KEY, ds_app VARCHAR(100), approot VARCHAR(20));
CREATE TABLE ts_op (id_op INT PRIMARY KEY, ds_op VARCHAR(100), req_tag VARCHAR(20), req_prm VARCHAR(20), id_pro INT);
CREATE TABLE ts_unt (id_unt INT PRIMARY KEY, ds_unt VARCHAR(100), cd_unt VARCHAR(10), tg_tpunt VARCHAR(10), id_dom INT, id_ger INT,
  indirizzo VARCHAR(100), telefono VARCHAR(100), email VARCHAR(100), dt_inizio DATETIME, dt_fine DATETIME);
CREATE TABLE ts_ris (id_ris INT PRIMARY KEY, ds_ris VARCHAR(100), cd_ris VARCHAR(10), id_dom INT, dt_inizio DATETIME, dt_fine DATETIME);
CREATE TABLE ts_ute (id_ute INT PRIMARY KEY, id_ana INT, id_dom INT, nota VARCHAR(100), dt_inizio DATETIME, dt_fine DATETIME);
CREATE TABLE ts_uteunt (id_ute INT, id_unt INT, id_pro INT, PRIMARY KEY (id_ute, id_unt));
CREATE TABLE ts_uteris (id_ute INT, id_ris INT, id_pro INT, PRIMARY KEY (id_ute, id_ris));
CREATE TABLE ts_untris (id_unt INT, id_ris INT, id_pro INT, PRIMARY KEY (id_unt, id_ris));
CREATE TABLE ts_auth (id_ute INT, id_app INT, id_pro INT, PRIMARY KEY (id_ute, id_app));
CREATE TABLE ts_ses (tg_ses CHAR(16) PRIMARY KEY, id_ute INT, dt_start DATETIME, dt_stop DATETIME, machine VARCHAR(50),
  nickname VARCHAR(100), context VARCHAR(255));
CREATE TABLE ts_req (tg_ses CHAR(16), dt_req DATETIME, id_op INT, fl_wait CHAR(1));
CREATE TABLE tl_log (id_log INT PRIMARY KEY, dt_log DATETIME, id_ute INT, id_app INT, type INT, param TEXT, addr VARCHAR(50));
-- anagrafe e territorio
CREATE TABLE ta_ana (id_ana INT PRIMARY KEY, cognome VARCHAR(50), nome VARCHAR(50), sesso CHAR(1), dt_nascita DATETIME, id_comnas INT,
  codicefiscale VARCHAR(16), indirizzores VARCHAR(100), id_capres INT, id_comres INT, indirizzodom VARCHAR(100), id_capdom INT,
  id_comdom INT, email VARCHAR(100), telefono VARCHAR(50), dt_reg DATETIME);
CREATE TABLE ta_anadom (id_ana INT, id_dom INT, PRIMARY KEY (id_ana, id_dom));
CREATE TABLE tt_provincia (id_provincia INT PRIMARY KEY, ds_provincia VARCHAR(50));
CREATE TABLE tt_comune (id_comune INT PRIMARY KEY, ds_comune VARCHAR(100), fisco VARCHAR(4), id_ger INT, id_provincia INT);
CREATE TABLE tt_cap (id_cap INT PRIMARY KEY, ds_cap VARCHAR(10));
-- prestazioni
CREATE TABLE tp_tpatt (id_tpatt INT PRIMARY KEY, ds_tpatt VARCHAR(100));
CREATE TABLE tp_att (id_att INT PRIMARY KEY, ds_att VARCHAR(100), id_tpatt INT);
CREATE TABLE tp_ctr (id_ctr INT PRIMARY KEY, ds_ctr VARCHAR(100), tg_tpctr VARCHAR(10), mt_ctr VARCHAR(100));
CREATE TABLE tp_ctt (id_ctt INT PRIMARY KEY, dt_inizio DATETIME, dt_fine DATETIME, id_ana INT, id_ute INT, dt_reg DATETIME);
CREATE TABLE tp_erb (id_erb INT PRIMARY KEY, id_att INT, id_unt INT, id_ris INT, tg_tpctr VARCHAR(10), id_broker INT, durata INT, attesa INT);
CREATE TABLE tp_cnd (id_ris INT, tg_tpctr VARCHAR(10), dt_inizio DATETIME, tg_lis VARCHAR(10));
CREATE TABLE tp_lis (tg_lis VARCHAR(10), id_att INT, valore DOUBLE, quota DOUBLE);
CREATE TABLE tp_erz (id_erz INT PRIMARY KEY, id_unt INT, id_ris INT, id_att INT, id_ctr INT, id_ana INT, id_ctt INT, id_ute INT,
  dt_richiesta DATETIME, dt_proposta DATETIME, dt_inizio DATETIME, dt_fine DATETIME, dt_reg DATETIME, nota VARCHAR(255), fl_stato CHAR(1));
CREATE TABLE tb_broker (id_broker INT PRIMARY KEY, ds_broker VARCHAR(100), id_ris INT, type VARCHAR(10), `use` VARCHAR(10));
CREATE TABLE tb_urn (id_urn INT PRIMARY KEY, ds_urn VARCHAR(100), name VARCHAR(100), port INT);
-- presa in carico
CREATE TABLE tr_stato (id_stato INT PRIMARY KEY, ds_stato VARCHAR(50), tg_tpunt VARCHAR(10));
CREATE TABLE tr_regstato (id_regstato INT PRIMARY KEY, verbo VARCHAR(50), id_statocurr INT, id_statonext INT, id_pro INT);
CREATE TABLE tr_carico (id_unt INT, id_ana INT, id_stato INT, dt_stato DATETIME, id_ute INT, PRIMARY KEY (id_unt, id_ana));
CREATE TABLE tr_history (id_ana INT, dt_history DATETIME, id_unt INT, id_regstato INT, id_ute INT);
-- fascicoli e documenti
CREATE TABLE td_fas (id_fas INT PRIMARY KEY, ds_fas VARCHAR(100), id_unt INT, id_ana INT, id_ute INT, dt_inizio DATETIME, dt_fine DATETIME,
  dt_reg DATETIME, nota VARCHAR(255), fl_stato CHAR(1));
CREATE TABLE td_tmplt (id_tmplt INT PRIMARY KEY, ds_tmplt VARCHAR(100), id_dom INT, xml_tmplt TEXT);
CREATE TABLE td_tpdoc (id_tpdoc INT PRIMARY KEY, ds_tpdoc VARCHAR(100), id_dom INT, xml_tpdoc TEXT, id_tmplt INT);
CREATE TABLE td_doc (id_doc INT PRIMARY KEY, ds_doc VARCHAR(100), dt_doc DATETIME, id_tpdoc INT, xml_doc TEXT, id_ute INT, dt_reg DATETIME, fl_stato CHAR(1));
CREATE TABLE td_docfas (id_doc INT, id_fas INT, PRIMARY KEY (id_doc, id_fas));
CREATE TABLE td_docerz (id_doc INT, id_erz INT, PRIMARY KEY (id_doc, id_erz));
CREATE TABLE td_dcb (id_dcb INT PRIMARY KEY, id_unt INT, id_tpdoc INT, id_att INT);
CREATE TABLE td_tab (id_tab INT PRIMARY KEY, cd_tab VARCHAR(20), ds_tab VARCHAR(100), query TEXT, id_dom INT);
CREATE TABLE td_elem (id_elem INT PRIMARY KEY, id_tab INT, cd_value VARCHAR(20), ds_value VARCHAR(100), nota VARCHAR(255));
-- contabilita'
CREATE TABLE tc_rap (id_rap INT PRIMARY KEY, ds_rap VARCHAR(100), cd_rap VARCHAR(10), id_dom INT);
CREATE TABLE tc_uterap (id_ute INT, id_rap INT, id_pro INT, PRIMARY KEY (id_ute, id_rap));
CREATE TABLE tc_mov (id_rap INT, id_mov INT, dt_ope DATETIME, dt_val DATETIME, importo DOUBLE, conto VARCHAR(20), rif VARCHAR(50),
  des VARCHAR(255), fl_ok CHAR(1), PRIMARY KEY (id_rap, id_mov));
-- import/export
CREATE TABLE tx_ioop (id_ioop INT PRIMARY KEY, ds_ioop VARCHAR(100), id_unt INT, id_pro INT, mode CHAR(1), param VARCHAR(255),
  target VARCHAR(255), value VARCHAR(1000));
