#!/usr/bin/env bash
# ./run.sh test     安装并启动测试所需(Mono, MariaDB), 然后运行全部测试
# ./run.sh example  同上, 然后运行示例程序
# 每一步在已完成时跳过, 新机器和用过的机器上都可运行.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v mariadbd >/dev/null || need+=(mariadb-server)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/3306) 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >/tmp/mariadbd.log 2>&1 &
  for _ in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS dal;
CREATE USER IF NOT EXISTS 'dal'@'127.0.0.1' IDENTIFIED BY 'dal';
CREATE USER IF NOT EXISTS 'dal'@'localhost' IDENTIFIED BY 'dal';
GRANT ALL ON dal.* TO 'dal'@'127.0.0.1';
GRANT ALL ON dal.* TO 'dal'@'localhost';
SQL

case "${1:-test}" in
  test) dotnet test DALRALIA.DB.slnx ;;
  example)
    dotnet build examples/DALRALIA.DB.Example/DALRALIA.DB.Example.csproj
    mono examples/DALRALIA.DB.Example/bin/Debug/net48/DALRALIA.DB.Example.exe ;;
  *) echo "usage: ./run.sh [test|example]" >&2; exit 2 ;;
esac
