-- SoldeVex ERP business layer: what the program needs to run at all.

-- Application parameters: database log-in (BASE_LOGIN_TYPE 1; 2 = LDAP), lock-out after 3 wrong passwords,
-- and the LDAP directory (a slapd on this machine).
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_LOGIN_TYPE', '1');
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_PWD_LOCK_NUM', '3');
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_LDAP_PATH_ENTRY', 'LDAP://127.0.0.1:3389/dc=soldevex,dc=local');
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_LDAP_DOMAIN', 'dc=soldevex,dc=local');
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_LDAP_USERNAME_PATTERN', 'uid={1},ou=people,{0}');
INSERT INTO [base_param_application] ([param_name], [param_value]) VALUES ('BASE_LDAP_USER_SEARCH_FILTER', '(uid={0})');

-- The administrator: password 'admin', stored as SolreraCryptography.Encrypt('admin') under the configured key.
INSERT INTO [base_sys_user] ([user_id], [password], [format_name], [instance], [ldap_id], [numerrlogon], [numerrlogon_locked], [locked], [approval])
VALUES ('admin', 'SeIhgoQMUvWNIbRDMBJkJg==', 'Administrator', '00000', 'admin', 0, 0, '0', '0');

-- Data dictionary of dev_object (MassCopy saves through it) and try_emp_main (LoadRecordGrid2).
INSERT INTO [core_data_dict_structure] ([instance], [package_name], [table_name], [status], [build_system], [build_custom])
VALUES ('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'A', 0, 0);
INSERT INTO [core_data_dict_structure] ([instance], [package_name], [table_name], [status], [build_system], [build_custom])
VALUES ('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'A', 0, 0);

INSERT INTO [core_data_dict_structure_field] ([instance], [package_name], [table_name], [field_name], [status], [build_system], [build_custom], [seq], [field_type], [data_type], [is_key], [is_mandatory]) VALUES
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'instance', 'A', 0, 0, 1, 'P', 'string', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'name', 'A', 0, 0, 2, 'P', 'string', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'type', 'A', 0, 0, 3, 'P', 'string', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'version', 'A', 0, 0, 4, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'active', 'A', 0, 0, 5, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'locked', 'A', 0, 0, 6, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'application', 'A', 0, 0, 7, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'module', 'A', 0, 0, 8, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'submodule', 'A', 0, 0, 9, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'object', 'A', 0, 0, 10, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'view', 'A', 0, 0, 11, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'code_dev', 'A', 0, 0, 12, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'code_prod', 'A', 0, 0, 13, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'description', 'A', 0, 0, 14, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'create_by', 'A', 0, 0, 15, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'create_datetime', 'A', 0, 0, 16, 'P', 'datetime', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'change_by', 'A', 0, 0, 17, 'P', 'string', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'dev_object', 'change_datetime', 'A', 0, 0, 18, 'P', 'datetime', 'N', 'N');

INSERT INTO [core_data_dict_structure_field] ([instance], [package_name], [table_name], [field_name], [status], [build_system], [build_custom], [seq], [field_type], [data_type], [is_key], [is_mandatory]) VALUES
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'instance', 'A', 0, 0, 1, 'P', 'string', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'empid', 'A', 0, 0, 2, 'P', 'string', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'sequence', 'A', 0, 0, 3, 'P', 'int32', 'Y', 'Y'),
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'start_date', 'A', 0, 0, 4, 'P', 'int32', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'end_date', 'A', 0, 0, 5, 'P', 'int32', 'N', 'N'),
('00000', 'SoldeVex.ERP.Business.Core', 'try_emp_main', 'employee_name', 'A', 0, 0, 6, 'P', 'string', 'N', 'N');
