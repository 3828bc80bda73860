#!/bin/bash
# Starts the local hosts the program and its tests talk to, and does nothing more when they run:
#  - a WordPress blog at http://127.0.0.1:8080/ (user tbuser, password tbpass), from Debian's
#    packages, on MariaDB and PHP's own web server;
#  - an FTP server at 127.0.0.1:2121 (user tbftp, password tbftp), python3-pyftpdlib, serving the
#    writable folder $TB_FTP_DIR (default /tmp/tb-ftp).
set -e
FTP_DIR=${TB_FTP_DIR:-/tmp/tb-ftp}
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 1 60); do "$@" && return 0; sleep 1; done; echo "hosts: '$*' did not come up" >&2; return 1; }

packages="wordpress wordpress-theme-twentytwentyone mariadb-server php-cli php-mysql php-xml python3-pyftpdlib curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

if ! up 8080; then
    if ! mysqladmin ping >/dev/null 2>&1; then
        (mysqld_safe >/tmp/tb-mysqld.log 2>&1 &)
        wait_for mysqladmin ping >/dev/null 2>&1
    fi
    mysqladmin create wordpress >/dev/null 2>&1 || true
    # MariaDB's root signs in through the Unix socket, as the root user that runs PHP here.
    cat >/etc/wordpress/config-default.php <<'PHP'
<?php
define('DB_NAME', 'wordpress');
define('DB_USER', 'root');
define('DB_PASSWORD', '');
define('DB_HOST', 'localhost');
define('WP_CONTENT_DIR', '/var/lib/wordpress/wp-content');
PHP
    # php -S serves /usr/share/wordpress; WordPress keeps uploads under WP_CONTENT_DIR.
    mkdir -p /var/lib/wordpress/wp-content/uploads
    ln -sfn /var/lib/wordpress/wp-content/uploads /usr/share/wordpress/wp-content/uploads
    (php -S 127.0.0.1:8080 -t /usr/share/wordpress >/tmp/tb-php.log 2>&1 &)
    wait_for up 8080
    if ! curl -s http://127.0.0.1:8080/wp-login.php | grep -q user_login; then
        curl -s -o /dev/null --data-urlencode weblog_title="Travelling test blog" \
            --data-urlencode user_name=tbuser --data-urlencode admin_password=tbpass \
            --data-urlencode admin_password2=tbpass --data-urlencode pw_weak=1 \
            --data-urlencode admin_email=tbuser@example.com --data-urlencode blog_public=0 \
            "http://127.0.0.1:8080/wp-admin/install.php?step=2"
        HTTP_HOST=127.0.0.1:8080 php -r '$_SERVER["HTTP_HOST"] = getenv("HTTP_HOST");
            require "/usr/share/wordpress/wp-load.php"; switch_theme("twentytwentyone");'
    fi
fi

if ! up 2121; then
    mkdir -p "$FTP_DIR"
    (/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u tbftp -P tbftp -d "$FTP_DIR" -w >/tmp/tb-ftp.log 2>&1 &)
    wait_for up 2121
fi
echo "hosts: blog http://127.0.0.1:8080/ (tbuser/tbpass), FTP 127.0.0.1:2121 (tbftp/tbftp) in $FTP_DIR"
