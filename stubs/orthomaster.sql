-- Stand-in for the OrthoMaster SQL Server database: the tables and columns that OrthoDL reads,
-- and a small sample practice whose dates are relative to today.
-- Made with: sqlite3 orthomaster.db < stubs/orthomaster.sql
-- Dates are stored as 'yyyy-MM-dd' text (times as 'yyyy-MM-dd HH:mm:ss'), ids of SQL Server's
-- uniqueidentifier as upper-case Guid text, money as numeric, bit as 0 or 1.
create table patient (unid integer primary key, first_name text, last_name text, full_name text, email text,
    birth_date text, sex text, status text, address text, city text, state text, zip text,
    delete_f integer not null default 0, create_date text);
create table phone_type (phone_type text primary key, sort_order integer);
create table patient_phone (patient_id integer, phone_type text, phone text);
create table resp_party (resp_party_id text primary key, email text, addr1 text, city text, state text, zip text,
    create_date text);
create table resp_party_xref (rpx_id text primary key, resp_party_id text, patient_id integer, relation text,
    rank integer, lives_with_patient_f integer, locked_f integer, spouse_relation_1 text, spouse_relation_2 text);
create table spouse (resp_party_id text, spouse_num integer, first_name text, last_name text, birth text);
create table config (category text, config_name text, config_value text);
create table procs (unid integer primary key, proc_name text, prim_minutes integer, reserved_f integer);
create table users (unid integer primary key, display_name text, user_type integer);
create table needs_appt (unid text primary key, patient_id integer, office integer, needs_date text, recall_f integer);
create table appt (unid text primary key, patient_id integer, office integer, office_date text, prim_start_time text,
    prim_end_time text, status text, doctor_id integer, proc_id integer);
create table contract (contract_id text primary key, patient_id integer, first_date text, status integer);
create table contract_resp_party (crp_id text primary key, contract_id text, rpx_id text, rsi_id text,
    total_fee numeric, balance numeric, monthly_amt numeric, months integer, initial_amt numeric, unbilled numeric,
    amt_due numeric);
create table contract_monthlies (contract_monthly_id text primary key, crp_id text, billing_id text, bill_f integer,
    month_number integer, amt numeric);
create table transaction_type (transaction_type_id integer primary key, internal_use_cd text,
    default_debit_credit text, adjustment_f integer, behavior_cd integer);
create table billing (billing_id text primary key, crp_id text, patient_id integer, transaction_type_id integer,
    trans_date text, amt numeric, bill_desc text);
create table statement_control (stmt_date text, stmt_month text);
create table rpx_spouse_ins (rsi_id text primary key, ins_name_id text, coverage text);
create table ins_name (ins_name_id text primary key, ins_name text);

-- The sample practice. 100001 has appointments, 100002 billing and 100003 a recall in the last
-- two years; 100004's activity is older, 100005 is deleted, and 5001's id is under 100000.
insert into patient values
 (100001, 'Alice', 'Able', 'Alice Able', 'alice@example.com', '2012-05-01', 'F', 'Active', '12 Elm St', 'Springfield', 'IL', '00003', 0, '2021-03-01'),
 (100002, 'Bob', 'Baker', 'Bob Baker', null, '2010-02-11', 'M', 'Completed', '1 O''Neil Rd', 'Springfield', 'IL', '00003', 0, '2021-06-15'),
 (100003, 'Carol', 'Cole', 'Carol Cole', 'carol@example.com', '2013-09-30', 'F', 'Active', '7 Oak Ave', 'Shelbyville', 'IL', '00002', 0, '2022-01-10'),
 (100004, 'Dan', 'Dole', 'Dan Dole', 'dan@example.com', '2005-12-24', 'M', 'Active', '9 Pine Ln', 'Springfield', 'IL', '00003', 0, '2020-08-20'),
 (100005, 'Eve', 'Eden', 'Eve Eden', 'eve@example.com', '2011-07-04', 'F', 'Active', '3 Birch Ct', 'Springfield', 'IL', '00003', 1, '2021-04-01'),
 (5001, 'Lou', 'Low', 'Lou Low', 'lou@example.com', '2009-03-03', 'M', 'Active', '5 Ash Dr', 'Springfield', 'IL', '00003', 0, '2021-01-05');
insert into phone_type values ('Mobile', 1), ('Dad Cell', 2), ('Mom Cell', 3), ('Home', 4), ('Work', 5), ('Other', 6);
insert into patient_phone values
 (100001, 'Home', '555-0101'), (100001, 'Work', '555-0102'), (100001, 'Mom Cell', '555-0103'),
 (100001, 'Dad Cell', '555-0104'), (100001, 'Other', '555-0105'),
 (100002, 'Home', '555-0201'),
 (100003, 'Mobile', '555-0301');

-- A1 has a recent and an old patient, A2 only an old one, A3 one recent patient; A4 is an
-- insurance party with no spouse row.
insert into resp_party values
 ('A1000000-0000-0000-0000-000000000000', 'ann@example.com', '12 Elm St', 'Springfield', 'IL', '00003', '2021-03-01'),
 ('A2000000-0000-0000-0000-000000000000', null, '9 Pine Ln', 'Springfield', 'IL', '00003', '2020-08-20'),
 ('A3000000-0000-0000-0000-000000000000', null, '1 O''Neil Rd', 'Springfield', 'IL', '00003', '2021-06-15'),
 ('A4000000-0000-0000-0000-000000000000', null, '1 Plan Way', 'Capital City', 'IL', '00000', '2021-03-01');
insert into resp_party_xref values
 ('B1000000-0000-0000-0000-000000000000', 'A1000000-0000-0000-0000-000000000000', 100001, 'Mother', 1, 1, 0, 'Wife', null),
 ('B2000000-0000-0000-0000-000000000000', 'A1000000-0000-0000-0000-000000000000', 100004, 'Mother', 1, 0, 0, 'Wife', null),
 ('B3000000-0000-0000-0000-000000000000', 'A2000000-0000-0000-0000-000000000000', 100004, 'Father', 2, 0, 0, null, null),
 ('B4000000-0000-0000-0000-000000000000', 'A3000000-0000-0000-0000-000000000000', 100002, 'Mother', 1, 1, 0, null, null),
 ('B5000000-0000-0000-0000-000000000000', 'A4000000-0000-0000-0000-000000000000', 100001, 'Insurance', 2, 0, 0, null, null);
insert into spouse values
 ('A1000000-0000-0000-0000-000000000000', 1, 'Ann', 'Able', '1980-01-15'),
 ('A1000000-0000-0000-0000-000000000000', 2, 'Andy', 'Able', '1979-06-02'),
 ('A2000000-0000-0000-0000-000000000000', 1, 'Don', 'Dole', '1975-11-30'),
 ('A3000000-0000-0000-0000-000000000000', 1, 'Bea', 'Baker', '1982-04-18');

insert into config values
 ('Company', 'Name', 'Sample Orthodontics'), ('Company', 'Addr1', '500 Main St'), ('Company', 'City', 'Capital City'),
 ('Company', 'State', 'IL'), ('Company', 'Zip', '00000'), ('Company', 'Phone', '555-010-0000'),
 ('Company', 'Website', 'www.example.com'), ('Company', 'Fax', '555-010-0001'), ('Statements', 'City', 'Elsewhere');
insert into procs values (1, 'Adjustment', 30, 0), (2, 'Consultation', 60, 0), (3, 'Lunch Block', 45, 1);
insert into users values (1, 'Dr. Smith', 1), (2, 'Dr. Jones', 1), (3, 'Front Desk', 2);

insert into needs_appt values
 ('C1000000-0000-0000-0000-000000000000', 100003, 1, date('now', '+30 days'), 1),
 ('C2000000-0000-0000-0000-000000000000', 100001, 2, date('now', '+60 days'), 0),
 ('C3000000-0000-0000-0000-000000000000', 100004, 1, date('now', '-3 years'), 1);

insert into appt values
 ('D1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-30 days'), '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1),
 ('D2000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-60 days'), '1900-01-01 10:00:00', '1900-01-01 10:59:00', 'B', 2, 2),
 ('D3000000-0000-0000-0000-000000000000', 100001, 2, date('now', '+14 days'), '1900-01-01 14:30:00', '1900-01-01 14:59:00', null, 1, 1),
 ('D4000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-90 days'), '1900-01-01 08:00:00', '1900-01-01 08:29:00', 'C', 1, 1),
 ('D5000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-20 days'), '1900-01-01 12:00:00', '1900-01-01 12:44:00', 'M', 1, 3),
 ('D6000000-0000-0000-0000-000000000000', 100004, 1, date('now', '-3 years'), '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1),
 ('D7000000-0000-0000-0000-000000000000', 100005, 1, date('now', '-10 days'), '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1),
 ('D8000000-0000-0000-0000-000000000000', 5001, 2, date('now', '-15 days'), '1900-01-01 11:00:00', '1900-01-01 11:59:00', 'M', 2, 2);

insert into statement_control values
 (date('now', '-5 days'), date('now', '-5 days', 'start of month')), (date('now', '-35 days'), date('now', '-35 days', 'start of month')),
 (date('now', '-65 days'), date('now', '-65 days', 'start of month')), (date('now', '-95 days'), date('now', '-95 days', 'start of month')),
 (date('now', '-125 days'), date('now', '-125 days', 'start of month')), (date('now', '-155 days'), date('now', '-155 days', 'start of month')),
 (date('now', '-185 days'), date('now', '-185 days', 'start of month'));
insert into transaction_type values
 (1, 'MonthlyFee', 'D', 0, 3), (2, 'Payment', 'C', 0, 0), (3, 'Adjustment', 'C', 1, 0), (4, 'Charge', 'D', 0, 0);
insert into ins_name values ('EE000000-0000-0000-0000-000000000000', 'Sample Dental Plan');
insert into rpx_spouse_ins values ('DD000000-0000-0000-0000-000000000000', 'EE000000-0000-0000-0000-000000000000', 'Dental');

-- E1: 100001's active contract, paid by A1 (F1) and an insurance ledger without a policy (F3);
-- E2: 100002's, with a policy; E4 belongs to the old patient and E5 is closed (status 2).
insert into contract values
 ('E1000000-0000-0000-0000-000000000000', 100001, date('now', '-200 days'), 1),
 ('E2000000-0000-0000-0000-000000000000', 100002, '1900-01-01', 0),
 ('E4000000-0000-0000-0000-000000000000', 100004, date('now', '-4 years'), 1),
 ('E5000000-0000-0000-0000-000000000000', 100001, date('now', '-3 years'), 2);
insert into contract_resp_party values
 ('F1000000-0000-0000-0000-000000000000', 'E1000000-0000-0000-0000-000000000000', 'B1000000-0000-0000-0000-000000000000', null, 3000, 2855, 100, 24, 600, 1500, 355),
 ('F2000000-0000-0000-0000-000000000000', 'E2000000-0000-0000-0000-000000000000', 'B4000000-0000-0000-0000-000000000000', 'DD000000-0000-0000-0000-000000000000', 2000, 50, 0, 0, 2000, 0, 50),
 ('F3000000-0000-0000-0000-000000000000', 'E1000000-0000-0000-0000-000000000000', 'B5000000-0000-0000-0000-000000000000', null, 1000, 0, 0, 0, 0, 0, 0),
 ('F4000000-0000-0000-0000-000000000000', 'E4000000-0000-0000-0000-000000000000', 'B2000000-0000-0000-0000-000000000000', null, 2500, 0, 100, 25, 0, 0, 0),
 ('F5000000-0000-0000-0000-000000000000', 'E5000000-0000-0000-0000-000000000000', 'B1000000-0000-0000-0000-000000000000', null, 500, 0, 0, 0, 0, 0, 0);
insert into contract_monthlies values
 ('CC100000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 'BB700000-0000-0000-0000-000000000000', 1, 8, 100),
 ('CC200000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', null, 0, 10, 100),
 ('CC300000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', null, 0, 9, 110);
insert into billing values
 ('BB100000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-130 days'), 100, 'Monthly fee'),
 ('BB200000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-100 days'), 100, 'Monthly fee'),
 ('BB300000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 2, date('now', '-90 days'), -120, 'Payment - thank you'),
 ('BB400000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-70 days'), 100, 'Monthly fee'),
 ('BB500000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-40 days'), 100, 'Monthly fee'),
 ('BB600000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 3, date('now', '-38 days'), -60, 'Courtesy adjustment'),
 ('BB700000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 1, date('now', '-10 days'), 100, 'Monthly fee'),
 ('BB800000-0000-0000-0000-000000000000', 'F1000000-0000-0000-0000-000000000000', 100001, 4, date('now', '-2 days'), 35, 'Broken bracket'),
 ('BB900000-0000-0000-0000-000000000000', 'F2000000-0000-0000-0000-000000000000', 100002, 4, date('now', '-20 days'), 50, 'Records fee'),
 ('BBA00000-0000-0000-0000-000000000000', 'F4000000-0000-0000-0000-000000000000', 100004, 1, date('now', '-3 years'), 100, 'Monthly fee');
