-- Roles of the users (ids are the UserRoleTitle values); permissions as MultiStringSimple writes FunctionalPermission names.
CREATE TABLE IF NOT EXISTS user_role (id int4 NOT NULL PRIMARY KEY, permissions varchar(1000));
INSERT INTO user_role (id, permissions) VALUES
-- 1 Administrator: every permission
(1, 'change_password,ldb_create_archive,ldb_restore_from_archive,arm_modify,cdb_import,frm_contragents,fill_contragent_list,goods_list,fill_goods_list,packages_list,certificate_view,certificate_create,certificate_update,certificate_delete,certificate_print,admin_users,admin_settings,admin_sync,admin_statistics,admin_columns_settings,frm_certificates,frm_search'),
-- 2 User: all but the admin_* ones
(2, 'change_password,ldb_create_archive,ldb_restore_from_archive,arm_modify,cdb_import,frm_contragents,fill_contragent_list,goods_list,fill_goods_list,packages_list,certificate_view,certificate_create,certificate_update,certificate_delete,certificate_print,frm_certificates,frm_search'),
-- 3 LimittedUser (expired key): viewing and printing certificates, the certificate and search sections, changing the password
(3, 'change_password,certificate_view,certificate_print,frm_certificates,frm_search')
ON CONFLICT (id) DO UPDATE SET permissions = EXCLUDED.permissions;
