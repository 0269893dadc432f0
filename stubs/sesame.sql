-- Stand-in for the Sesame Access database: the tables SesameDL.Clean empties and SesameDL inserts
-- into, with the columns its inserts name. Made with: sqlite3 sesame.db < stubs/sesame.sql
create table Patients (id text primary key, firstname text, lastname text, birthdate text, status text, AddressID text);
create table Addresses (id text primary key, country text, state text, city text, street text, zipcode text);
create table Phones (id text primary key, phonenumber text);
create table Emails (id text primary key, email text, ownername text);
create table PatientPhoneLinks (id text primary key, patientid text, phoneid text, phonetype integer);
create table PatientEmailLinks (id text primary key, patientid text, emailid text, Emailtype integer);
create table Responsibles (id text primary key, firstname text, lastname text, birthdate text, AddressID text);
create table ResponsiblePhoneLinks (id text primary key, ResponsibleID text, phoneid text, phonetype integer);
create table ResponsibleEmailLinks (id text primary key, responsibleid text, emailid text, Emailtype integer);
create table PatientResponsibleLinks (id text primary key, PatientID text, ResponsibleID text);
create table Offices (id text primary key, officeName text, AddressID text);
create table Procedures (id text primary key, ProcedureCode text, Description text, Duration integer, Amount numeric);
create table Staff (id text primary key, firstname text, lastname text, speciality text);
create table Recalls (id text primary key, PatientID text, OfficeID text, RecallDate text);
create table Appointments (id text primary key, patientID text, staffID text, OfficeID text, AppointmentDateTime text,
    Duration integer, Amount numeric, Status text, Noshow integer);
create table AppointmentProcedureLinks (ID text primary key, AppointmentID text, ProcedureID text);
create table InsuranceContracts (ID text primary key, IID text, InsurancePlan text, Carrier text, InsurancePlanType integer,
    Rank integer, DentalBenefit numeric, DentalUsed numeric, OrthoBenefit numeric, OrthoUsed numeric, BenefitMonth integer,
    EmployerID text);
create table Accounts (id text primary key, patientResponsibleLinkID text, InsuranceContractID text, currentDue numeric,
    Over30 numeric, Over60 numeric, Over90 numeric, Balance numeric, Total numeric, NextPaymentDate text,
    NextPaymentAmount numeric);
create table Ledgers (id text primary key, accountID text, LedgerDateTime text, Amount numeric, Description text,
    LedgerType text, Due numeric, Balance numeric);
