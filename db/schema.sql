-- SoldeVex ERP business layer: the tables the code reads and writes (T-SQL; also runs through sqlite3 as it is).

-- Application parameters and users
CREATE TABLE [base_param_application] (
    [param_name] NVARCHAR(100) NOT NULL PRIMARY KEY,
    [param_value] NVARCHAR(500) NULL
);

CREATE TABLE [base_sys_user] (
    [user_id] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [password] NVARCHAR(200) NULL,
    [format_name] NVARCHAR(200) NULL,
    [instance] NVARCHAR(10) NULL,
    [ldap_id] NVARCHAR(100) NULL,
    [numerrlogon] INT NOT NULL DEFAULT 0,
    [numerrlogon_locked] INT NOT NULL DEFAULT 0,
    [locked] NVARCHAR(1) NOT NULL DEFAULT '0',
    [approval] NVARCHAR(1) NOT NULL DEFAULT '0'
);

CREATE TABLE [log_audit_login] (
    [landscape] NVARCHAR(10) NULL,
    [user_id] NVARCHAR(50) NULL,
    [emp_id] NVARCHAR(50) NULL,
    [ldap_id] NVARCHAR(100) NULL,
    [login_dt] NVARCHAR(14) NULL,
    [failed_status] NVARCHAR(1) NULL,
    [login_status] NVARCHAR(1) NULL,
    [err_message] NVARCHAR(200) NULL,
    [lock_status] NVARCHAR(1) NULL
);

-- Menus and the roles and profiles that reach them
CREATE TABLE [base_cust_menu] (
    [id] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [parent_id] NVARCHAR(50) NULL,
    [seq] INT NULL,
    [text] NVARCHAR(200) NULL,
    [target] NVARCHAR(200) NULL,
    [isfolder] NVARCHAR(1) NULL,
    [iconcls] NVARCHAR(100) NULL,
    [expanded] NVARCHAR(1) NULL,
    [landscape] NVARCHAR(10) NULL,
    [active] NVARCHAR(1) NULL,
    [menutype] NVARCHAR(10) NULL
);

CREATE TABLE [base_cust_profile] (
    [profile_id] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [acive] NVARCHAR(1) NULL
);

CREATE TABLE [base_cust_profile_menu] (
    [profile_id] NVARCHAR(50) NOT NULL,
    [menu_id] NVARCHAR(50) NOT NULL,
    PRIMARY KEY ([profile_id], [menu_id])
);

CREATE TABLE [base_cust_role] (
    [role_id] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [active] NVARCHAR(1) NULL
);

CREATE TABLE [base_cust_role_profile] (
    [role_id] NVARCHAR(50) NOT NULL,
    [profile_id] NVARCHAR(50) NOT NULL,
    PRIMARY KEY ([role_id], [profile_id])
);

CREATE TABLE [base_sys_user_role] (
    [user_id] NVARCHAR(50) NOT NULL,
    [role_id] NVARCHAR(50) NOT NULL,
    [approval] NVARCHAR(1) NULL,
    PRIMARY KEY ([user_id], [role_id])
);

CREATE TABLE [core_wf_cust_mass_approval] (
    [landscape] NVARCHAR(10) NOT NULL,
    [instance] NVARCHAR(10) NOT NULL,
    [bizproc_id] NVARCHAR(50) NOT NULL,
    PRIMARY KEY ([landscape], [instance], [bizproc_id])
);

-- Development objects
CREATE TABLE [dev_object] (
    [instance] NVARCHAR(10) NOT NULL,
    [name] NVARCHAR(200) NOT NULL,
    [type] NVARCHAR(50) NOT NULL,
    [version] NVARCHAR(50) NULL,
    [active] NVARCHAR(1) NULL,
    [locked] NVARCHAR(1) NULL,
    [application] NVARCHAR(100) NULL,
    [module] NVARCHAR(100) NULL,
    [submodule] NVARCHAR(100) NULL,
    [object] NVARCHAR(200) NULL,
    [view] NVARCHAR(200) NULL,
    [code_dev] NTEXT NULL,
    [code_prod] NTEXT NULL,
    [description] NVARCHAR(500) NULL,
    [create_by] NVARCHAR(50) NULL,
    [create_datetime] DATETIME NULL,
    [change_by] NVARCHAR(50) NULL,
    [change_datetime] DATETIME NULL,
    PRIMARY KEY ([instance], [name], [type])
);

CREATE TABLE [engine_object_versioning] (
    [instance] NVARCHAR(10) NOT NULL,
    [name] NVARCHAR(200) NOT NULL,
    [type] NVARCHAR(50) NOT NULL,
    [version_major] INT NOT NULL,
    [version_minor] INT NOT NULL,
    [version_revision] INT NOT NULL,
    [version_build] INT NOT NULL,
    [version] NVARCHAR(50) NULL,
    [active] NVARCHAR(1) NULL,
    [locked] NVARCHAR(1) NULL,
    [application] NVARCHAR(100) NULL,
    [module] NVARCHAR(100) NULL,
    [submodule] NVARCHAR(100) NULL,
    [object] NVARCHAR(200) NULL,
    [view] NVARCHAR(200) NULL,
    [code_dev] NTEXT NULL,
    [code_prod] NTEXT NULL,
    [description] NVARCHAR(500) NULL,
    [create_by] NVARCHAR(50) NULL,
    [create_datetime] DATETIME NULL,
    [change_by] NVARCHAR(50) NULL,
    [change_datetime] DATETIME NULL,
    PRIMARY KEY ([instance], [name], [type], [version_major], [version_minor], [version_revision], [version_build])
);

CREATE TABLE [base_sys_filedata] (
    [file_name_id] NVARCHAR(200) NOT NULL PRIMARY KEY,
    [content_type] NVARCHAR(100) NULL,
    [file_data] IMAGE NULL
);

-- Start-up duties (ReflectionUtil)
CREATE TABLE [base_sys_controller_registered] (
    [controller_type_name] NVARCHAR(300) NOT NULL PRIMARY KEY,
    [controller_name_change] NVARCHAR(100) NULL,
    [registered] BIT NOT NULL DEFAULT 0
);

CREATE TABLE [base_sys_invoke_method_app_start] (
    [seq] INT NOT NULL PRIMARY KEY,
    [dll_name] NVARCHAR(200) NULL,
    [class_name] NVARCHAR(300) NULL,
    [method_name] NVARCHAR(100) NULL,
    [executed] BIT NOT NULL DEFAULT 0
);

-- Reports
CREATE TABLE [base_cust_report_catalog] (
    [report_id] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [report_title] NVARCHAR(200) NULL,
    [report_server_file] NVARCHAR(300) NULL,
    [report_param_program] NVARCHAR(200) NULL
);

CREATE TABLE [base_cust_report_parameter] (
    [report_id] NVARCHAR(50) NOT NULL,
    [report_param_name] NVARCHAR(100) NOT NULL,
    [report_param_parent] NVARCHAR(100) NOT NULL DEFAULT '',
    [active] BIT NOT NULL DEFAULT 1,
    PRIMARY KEY ([report_id], [report_param_name], [report_param_parent])
);

-- Messages
CREATE TABLE [core_message] (
    [package_name] NVARCHAR(100) NOT NULL,
    [message_code] NVARCHAR(200) NOT NULL,
    [status] NVARCHAR(1) NOT NULL,
    [build_system] INT NOT NULL,
    [build_custom] INT NOT NULL,
    [is_transported] NVARCHAR(1) NULL,
    [system_type] NVARCHAR(10) NULL,
    [default_type] NVARCHAR(10) NULL,
    [possible_type] NVARCHAR(10) NULL,
    [description] NTEXT NULL,
    [create_by] NVARCHAR(50) NULL,
    [create_at] DATETIME NULL,
    [change_by] NVARCHAR(50) NULL,
    [change_at] DATETIME NULL,
    PRIMARY KEY ([package_name], [message_code], [status], [build_system], [build_custom])
);

-- Data dictionary
CREATE TABLE [core_data_dict_structure] (
    [instance] NVARCHAR(10) NOT NULL,
    [package_name] NVARCHAR(100) NOT NULL,
    [table_name] NVARCHAR(100) NOT NULL,
    [status] NVARCHAR(1) NOT NULL,
    [build_system] INT NOT NULL DEFAULT 0,
    [build_custom] INT NOT NULL DEFAULT 0,
    [period_constraint_type] NVARCHAR(2) NULL,
    [period_start_date_field] NVARCHAR(100) NULL,
    [period_end_date_field] NVARCHAR(100) NULL,
    [period_sequence_field] NVARCHAR(100) NULL,
    [audit_create_by_field] NVARCHAR(100) NULL,
    [audit_change_by_field] NVARCHAR(100) NULL,
    [audit_create_at_field] NVARCHAR(100) NULL,
    [audit_change_at_field] NVARCHAR(100) NULL,
    PRIMARY KEY ([instance], [package_name], [table_name], [status], [build_system], [build_custom])
);

CREATE TABLE [core_data_dict_structure_field] (
    [instance] NVARCHAR(10) NOT NULL,
    [package_name] NVARCHAR(100) NOT NULL,
    [table_name] NVARCHAR(100) NOT NULL,
    [field_name] NVARCHAR(100) NOT NULL,
    [status] NVARCHAR(1) NOT NULL,
    [build_system] INT NOT NULL DEFAULT 0,
    [build_custom] INT NOT NULL DEFAULT 0,
    [is_transported] NVARCHAR(1) NULL,
    [system_type] NVARCHAR(10) NULL,
    [heading_title] NVARCHAR(100) NULL,
    [full_title] NVARCHAR(200) NULL,
    [description] NVARCHAR(500) NULL,
    [seq] INT NULL,
    [field_type] NVARCHAR(1) NULL,
    [parent_package] NVARCHAR(100) NULL,
    [parent_name] NVARCHAR(100) NULL,
    [domain_name] NVARCHAR(100) NULL,
    [domain_package] NVARCHAR(100) NULL,
    [fieldref_package] NVARCHAR(100) NULL,
    [fieldref_name] NVARCHAR(100) NULL,
    [is_key] NVARCHAR(1) NULL,
    [is_mandatory] NVARCHAR(1) NULL,
    [data_type] NVARCHAR(20) NULL,
    [data_length] INT NULL,
    [data_decimals] INT NULL,
    [default_value] NVARCHAR(200) NULL,
    [char_case] NVARCHAR(1) NULL,
    [conversion_libraryname] NVARCHAR(200) NULL,
    [conversion_classname] NVARCHAR(300) NULL,
    [conversion_function] NVARCHAR(100) NULL,
    [format_datetime] NVARCHAR(50) NULL,
    [currency_id] NVARCHAR(10) NULL,
    [is_masked] NVARCHAR(1) NULL,
    [is_compressed] NVARCHAR(1) NULL,
    [is_encrypted] NVARCHAR(1) NULL,
    [val_table] NVARCHAR(100) NULL,
    [val_field] NVARCHAR(100) NULL,
    [val_filter] NVARCHAR(500) NULL,
    [val_min_length] INT NULL,
    [val_max_length] INT NULL,
    [val_min_value] NVARCHAR(50) NULL,
    [val_max_value] NVARCHAR(50) NULL,
    [val_regex] NVARCHAR(500) NULL,
    [entry_help_package] NVARCHAR(100) NULL,
    [entry_help] NVARCHAR(100) NULL,
    [field_documentation] NVARCHAR(500) NULL,
    [is_foreign] NVARCHAR(1) NULL,
    [foreign_package] NVARCHAR(100) NULL,
    [foreign_table] NVARCHAR(100) NULL,
    [foreign_field] NVARCHAR(100) NULL,
    [foreign_type] NVARCHAR(10) NULL,
    [foreign_empty] NVARCHAR(1) NULL,
    [foreign_cardinality] NVARCHAR(10) NULL,
    [foreign_message_package] NVARCHAR(100) NULL,
    [foreign_message_name] NVARCHAR(100) NULL,
    [create_by] NVARCHAR(50) NULL,
    [create_at] DATETIME NULL,
    [change_by] NVARCHAR(50) NULL,
    [change_at] DATETIME NULL,
    PRIMARY KEY ([instance], [package_name], [table_name], [field_name], [status], [build_system], [build_custom])
);

CREATE TABLE [core_data_dict_fieldref] (
    [instance] NVARCHAR(10) NOT NULL,
    [package_name] NVARCHAR(100) NOT NULL,
    [fieldref_name] NVARCHAR(100) NOT NULL,
    [status] NVARCHAR(1) NOT NULL,
    PRIMARY KEY ([instance], [package_name], [fieldref_name], [status])
);

CREATE TABLE [core_data_dict_domain] (
    [instance] NVARCHAR(10) NOT NULL,
    [package_name] NVARCHAR(100) NOT NULL,
    [domain_name] NVARCHAR(100) NOT NULL,
    [status] NVARCHAR(1) NOT NULL,
    [build_system] INT NOT NULL DEFAULT 0,
    [build_custom] INT NOT NULL DEFAULT 0,
    [is_transported] NVARCHAR(1) NULL,
    [system_type] NVARCHAR(10) NULL,
    [data_type] NVARCHAR(20) NULL,
    [data_length] INT NULL,
    [data_decimals] INT NULL,
    [default_value] NVARCHAR(200) NULL,
    [char_case] NVARCHAR(1) NULL,
    [conversion_function] NVARCHAR(100) NULL,
    [is_masked] NVARCHAR(1) NULL,
    [is_compressed] NVARCHAR(1) NULL,
    [is_encrypted] NVARCHAR(1) NULL,
    [val_table] NVARCHAR(100) NULL,
    [val_min_length] INT NULL,
    [val_max_length] INT NULL,
    [val_min_value] NVARCHAR(50) NULL,
    [val_max_value] NVARCHAR(50) NULL,
    [val_regex] NVARCHAR(500) NULL,
    PRIMARY KEY ([instance], [package_name], [domain_name], [status], [build_system], [build_custom])
);

-- Sample table of the data-dictionary grid (LoadRecordGrid2); DITEM tells a row's period apart (period management)
CREATE TABLE [try_emp_main] (
    [instance] NVARCHAR(10) NOT NULL,
    [empid] NVARCHAR(20) NOT NULL,
    [sequence] INT NOT NULL,
    [start_date] INT NOT NULL,
    [end_date] INT NULL,
    [employee_name] NVARCHAR(200) NULL,
    [DITEM] NVARCHAR(50) NULL,
    PRIMARY KEY ([instance], [empid], [sequence], [start_date])
);
